/*
 * Exposes the identity manager's sign-in flows as HTTP actions under "account": password login,
 * password change, logout, session checks, OpenID and Windows sign-in. Each action hands its model
 * and the manager's default scheme to IBrirariaIdentityManager and returns the manager's result,
 * so the controller keeps no state of its own. OpenID sign-in spans two requests. The challenge
 * action points the redirect at the callback action, and the callback turns the provider name and
 * optional client claim id into a LoginExternalModel.
 */
using Briraria.Platform.Identity.Authentication;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Identity.Model;
using Briraria.Platform.StandIns;
using Microsoft.AspNetCore.Mvc;

namespace Briraria.Platform.Identity.Example;

[ApiController]
[Route("account")]
public class AccountController(IBrirariaIdentityManager identityManager) : ControllerBase
{
    [HttpPost("login")]
    public Task<BrirariaSignInResult> Login(LoginInputModel model, CancellationToken cancellationToken)
    {
        // Unlike the other actions, this one takes its scheme from the model's GetDefaultScheme
        // extension. User and Password are passed with !, so null values reach the manager
        // unchanged.
        return identityManager.PasswordSignInAsync(model, model.User!, model.Password!, model.GetDefaultScheme(identityManager), false, cancellationToken);
    }

    [HttpPost("change-password")]
    public async Task<BrirariaSignInResult?> ChangePassword(LoginConditionParamsChangePasswordModel model, CancellationToken cancellationToken)
    {
        return await identityManager.FixLoginConditionAsync(model, identityManager.GetDefaultScheme(), false, cancellationToken);
    }

    [HttpPost("logout")]
    public Task Logout(CancellationToken cancellationToken)
    {
        return identityManager.SignOutAsync(identityManager.GetDefaultScheme(), cancellationToken);
    }

    [HttpGet("active-session")]
    public async Task<object> ActiveSession(string? returnUrl, CancellationToken cancellationToken)
    {
        // The reply's returnUrl is the redirect URL the manager returns, not the query value that
        // came in.
        var (active, redirectUrl) = await identityManager.HasActiveSessionAsync(returnUrl!, cancellationToken);
        return new { active, returnUrl = redirectUrl };
    }

#pragma warning disable CS0618 // the library's own attribute
    /// <summary>
    /// Of the actions here, this is the only one that carries the Authentication attribute.
    /// </summary>
    [Authentication]
#pragma warning restore CS0618
    [HttpGet("me")]
    public object Me()
    {
        return new { userId = User.GetUserIdRegular(), userName = User.GetUserName() };
    }

    /// <summary>
    /// The headers that a request of this user to another service gets; the request is not sent.
    /// </summary>
    [HttpGet("outgoing-headers")]
    public async Task<Dictionary<string, string>> OutgoingHeaders(bool byPrincipal, [FromServices] IHttpIdentityHelper httpIdentityHelper, CancellationToken cancellationToken)
    {
        // The message only collects headers. It is disposed on return and never sent, and the
        // .invalid host name does not resolve.
        using var message = new HttpRequestMessage(HttpMethod.Get, "http://downstream.invalid/");
        // byPrincipal chooses between two ways of filling the headers: one works from the
        // request's ClaimsPrincipal, the other from the whole HttpContext.
        if (byPrincipal)
        {
            await httpIdentityHelper.ApplySessionHeadersAsync(User, message, cancellationToken);
        }
        else
        {
            await httpIdentityHelper.ApplySessionHeadersAsync(HttpContext, message);
        }
        // A header with several values is joined with "; ", so two values a and b become "a; b".
        // Content headers are not in message.Headers and are not returned.
        return message.Headers.ToDictionary(p => p.Key, p => string.Join("; ", p.Value));
    }

    [HttpGet("openid/{provider}")]
    public IActionResult OpenIdChallenge(string provider, string? loginHint, string? clientClaimId)
    {
        // provider fills the route segment and clientClaimId goes to the query string; a null
        // clientClaimId is left out of the URL.
        var redirectUrl = Url.Action(nameof(OpenIdCallback), new { provider, clientClaimId });
        // Without a login hint, extraProperties stays null and is passed on as null.
        var extraProperties = loginHint == null ? null : new Dictionary<string, string> { [OpenIdProviderStandInHandler.LoginHint] = loginHint };
        // provider names the cookie scheme that Program registers for it, and that scheme forwards
        // the challenge to the "{provider}.Provider" handler.
        return Challenge(identityManager.ConfigureOpenIdAuthenticationProperties(provider, redirectUrl!, extraProperties!), provider);
    }

    [HttpGet("openid-callback/{provider}")]
    public Task<BrirariaSignInResult> OpenIdCallback(string provider, string? clientClaimId, CancellationToken cancellationToken)
    {
        // An empty clientClaimId counts as absent, so only a non-empty value is added to Items.
        var model = new LoginExternalModel { Items = new() { [LoginModelExtensions.EXTERNAL_PROVIDER] = provider } };
        if (!string.IsNullOrEmpty(clientClaimId))
        {
            model.Items[LoginModelExtensions.CLIENT_CLAIM_ID] = clientClaimId;
        }
        return identityManager.OpenIdSignInAsync(model, identityManager.GetDefaultScheme(), false, cancellationToken);
    }

    [HttpPost("windows")]
    public Task<BrirariaSignInResult> Windows(CancellationToken cancellationToken)
    {
        // Windows sign-in always uses the Kerberos provider name, since no provider comes with the
        // request.
        var model = new LoginExternalModel { Items = new() { [LoginModelExtensions.EXTERNAL_PROVIDER] = BrirariaAuthenticationDefaults.Kerberos } };
        return identityManager.WindowsSignInAsync(model, identityManager.GetDefaultScheme(), false, cancellationToken);
    }
}
