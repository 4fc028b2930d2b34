using Briraria.Platform.Identity.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.Identity.Example;

/// <summary>
/// Puts the user's credentials on requests to other services: the session cookie or a bearer token.
/// </summary>
public class ExampleHttpIdentityHelper(
    HttpIdentityHelperBaseDependencies deps,
    IOptionsMonitor<CookieAuthenticationOptions> cookieOptions,
    ISessionManagerBase sessionManager) : HttpIdentityHelperBase(deps)
{
    protected override string SessionCookieName => cookieOptions.Get(BrirariaAuthenticationDefaults.AuthenticationScheme).Cookie.Name!;

    protected override async Task<string> GetSessionCookieAsync(string sessionId, CancellationToken cancellationToken = default)
    {
        return (await sessionManager.GetSidBySessionIdAsync(sessionId, cancellationToken))!;
    }
}
