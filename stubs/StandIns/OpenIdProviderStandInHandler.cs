// Stand-in for an OpenId provider and the OpenId handler, a sign-in service that is not rebuilt here.
// A challenge ends at once the way the real handler ends after the provider's callback: the user is
// signed in to SignInScheme with the challenge's properties and sent to their RedirectUri. The user's
// id at the provider is the challenge's "login_hint" item; without it the sign-in carries no claims.
// For examples and tests only.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.StandIns;

public class OpenIdProviderStandInOptions : AuthenticationSchemeOptions
{
    /// <summary>
    /// The cookie scheme that keeps what the provider told.
    /// </summary>
    public string SignInScheme { get; set; } = null!;
}

public class OpenIdProviderStandInHandler(
    IOptionsMonitor<OpenIdProviderStandInOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder) : AuthenticationHandler<OpenIdProviderStandInOptions>(options, logger, encoder)
{
    public const string LoginHint = "login_hint";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());

    protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        Claim[] claims = properties.Items.TryGetValue(LoginHint, out var subject) && !string.IsNullOrEmpty(subject)
            ? [new Claim(ClaimTypes.NameIdentifier, subject)]
            : [];
        await Context.SignInAsync(Options.SignInScheme, new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name)), properties);
        Response.Redirect(properties.RedirectUri ?? "/");
    }
}
