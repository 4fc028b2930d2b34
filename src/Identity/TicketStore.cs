/*
 * Stores authentication tickets as server-side sessions: the ticket key is a sid obtained from
 * ISessionManagerBase, and retrieval rebuilds the principal from the claims the manager returns
 * for that key. Only the overloads taking HttpContext are implemented, and each resolves the
 * manager from the request's services.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Identity;

/// <summary>
/// Реализация
/// </summary>
public sealed class TicketStore : ITicketStore
{
    /// <summary>
    /// Claim on the incoming principal that carries the session id, which StoreAsync turns into the
    /// key.
    /// </summary>
    private const string SessionIdClaimType = BrirariaClaimTypes.BrirariaSessionId;

    /// <summary>
    /// Used both as the identity's authentication type and as the ticket's scheme in RetrieveAsync.
    /// </summary>
    private readonly string _authScheme;
    
    /// <summary>
    /// The context-free overloads are hidden behind explicit implementation and always throw
    /// NotSupportedException, so callers must use the HttpContext versions.
    /// </summary>
    Task ITicketStore.RemoveAsync(string key)
    {
        throw new NotSupportedException();
    }

    Task ITicketStore.RenewAsync(string key, AuthenticationTicket ticket)
    {
        throw new NotSupportedException();
    }

    Task<AuthenticationTicket> ITicketStore.RetrieveAsync(string key)
    {
        throw new NotSupportedException();
    }

    Task<string> ITicketStore.StoreAsync(AuthenticationTicket ticket)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    public TicketStore(string authScheme)
    {
        _authScheme = authScheme;
    }

    /// <inheritdoc cref="ITicketStore.RemoveAsync(string, HttpContext, CancellationToken)"/>
    public async Task RemoveAsync(string key, HttpContext httpContext, CancellationToken cancellationToken)
    {
        var manager = GetSessionManager(httpContext);
        // удаляем с бд
        await manager.RemoveSessionBySidAsync(key, cancellationToken);
    }

    /// <inheritdoc cref="ITicketStore.RenewAsync(string, AuthenticationTicket, HttpContext, CancellationToken)"/>
    public async Task RenewAsync(string key, AuthenticationTicket ticket, HttpContext httpContext, CancellationToken cancellationToken)
    {
        var manager = GetSessionManager(httpContext);
        // The key is passed as the sid, and the ticket's principal goes to the manager for its
        // activity update.
        await manager.UpdateSessionActivityBySidAsync(key, ticket.Principal, cancellationToken);
    }

    /// <inheritdoc cref="ITicketStore.RetrieveAsync(string, HttpContext, CancellationToken)"/>
    public async Task<AuthenticationTicket?> RetrieveAsync(string key, HttpContext httpContext, CancellationToken cancellationToken)
    {
        var sessionManager = GetSessionManager(httpContext);
        var claims = await sessionManager.GetClaimsAsync(key, cancellationToken);
        // A null or empty claim set means there is no session for the key, so null is returned
        // instead of a ticket.
        if (claims == null || !claims.Any())
        {
            // сессию не нашли
            return null;
        }
        var id = new ClaimsIdentity(claims, _authScheme);
        return new AuthenticationTicket(new ClaimsPrincipal(id), _authScheme);
    }

    /// <inheritdoc cref="ITicketStore.StoreAsync(AuthenticationTicket, HttpContext, CancellationToken)"/>
    public Task<string> StoreAsync(AuthenticationTicket ticket, HttpContext httpContext, CancellationToken cancellationToken)
    {
        var id = ticket.Principal.Identity as ClaimsIdentity;
        // The null-forgiving operator assumes the principal's identity is a ClaimsIdentity.
        var sessionIdStr = id!.Claims.FirstOrDefault(c => c.Type == SessionIdClaimType)?.Value;

        // A whitespace-only value counts as missing, just like an absent claim.
        if (string.IsNullOrWhiteSpace(sessionIdStr))
        {
            throw new Exceptions.MissingClaimException(string.Format(Localization.CommonErrors.MISSING_CLAIM, SessionIdClaimType), SessionIdClaimType);
        }

        var manager = GetSessionManager(httpContext);
        // The returned sid, not the session id itself, becomes the ticket key that the other
        // methods receive.
        return manager.GetSidBySessionIdAsync(sessionIdStr);
    }




    private ISessionManagerBase GetSessionManager(HttpContext httpContext)
    {
        // Resolved from RequestServices on each call, so the manager comes from the current
        // request's scope.
        return httpContext.RequestServices.GetRequiredService<ISessionManagerBase>();
    }
}
