namespace Briraria.Platform.Identity;

using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http.Features;

/// <summary>
/// Обработка событий аутентификации для проверки состояния сессии.
/// </summary>
/// <typeparam name="TSession">Сессия</typeparam>
/// <typeparam name="TSessionId">Идентификатор сессии</typeparam>
/// <typeparam name="TUserId">Идентификатор пользователя</typeparam>
public class
    SessionCookieAuthenticationEvents<TSession, TSessionId, TUserId>
        : CookieAuthenticationEvents
{
    private readonly ISessionManager<TSession, TSessionId> _sessionManager;

    public SessionCookieAuthenticationEvents(ISessionManager<TSession, TSessionId> sessionManager)
    {
        _sessionManager = sessionManager;
    }

    /// <summary>
    /// Проверить сессию
    /// </summary>
    public override async Task ValidatePrincipal(CookieValidatePrincipalContext context)
    {
        // The lookups stop if the client drops the request.
        var cancellationToken = context.HttpContext.RequestAborted;

        // SingleOrDefault throws if more than one identity is authenticated.
        var identity =
            context.Principal!.Identities.SingleOrDefault(p => p.IsAuthenticated);
        // A cookie with no authenticated identity, or with no session id claim, is left as it is.
        if (identity == null)
        {
            return;
        }

        var scheme = context.Scheme.Name;

        // Извлекаем sessionId
        var sessionIdStr = identity.Claims.FirstOrDefault(p => p.Type == BrirariaClaimTypes.BrirariaSessionId)?.Value;

        if (string.IsNullOrEmpty(sessionIdStr))
        {
            return;
        }

        // The claim text is converted to the session id type by the type's converter in the
        // invariant culture; text that does not fit throws here.
        var sessionId = (TSessionId)TypeDescriptor.GetConverter(typeof(TSessionId)).ConvertFromInvariantString(sessionIdStr)!;
        var session = await _sessionManager.GetValidSessionAsync(sessionId, cancellationToken);
        // When the session is missing or invalid, the principal is rejected and the scheme's
        // cookie is cleared, so the next request is no longer signed in.
        if (session == null)
        {
            context.RejectPrincipal();
            await context.HttpContext.SignOutAsync(scheme);
            return;
        }

        // Only a valid session has its activity updated.
        await _sessionManager.UpdateSessionActivityAsync(session, context.Principal, cancellationToken);
    }
}
