/*
 * Sets up the session-based identity manager for ExampleUser and ExampleSession, turns on the
 * public session cookie and refuses sign-in to blocked users.
 */
using Briraria.Platform.Identity.Localization;

namespace Briraria.Platform.Identity.Example;

/// <summary>
/// Sign-in with database sessions and the public session cookie; a blocked user is refused.
/// </summary>
public class ExampleIdentityManager(
    IUserManager<ExampleUser, long> userManager,
    BrirariaIdentityManagerDependencies deps,
    ISessionManager<ExampleSession, Guid> sessionManager)
    : BrirariaIdentityManagerSession<ExampleUser, long, ExampleSession, Guid>(userManager, deps, sessionManager)
{
    protected override bool PublicSessionCookieEnabled => true;

    protected override Task<BrirariaSignInResult> ValidateLoginAsync(CancellationToken cancellationToken = default)
    {
        // Needs UserManager.CurrentUser to be set when called. A blocked user fails with
        // USER_LOCKED_OUT as both code and name; any other user passes.
        return Task.FromResult(UserManager.CurrentUser!.IsBlocked
            ? BrirariaSignInResult.Fail(CommonErrors.USER_LOCKED_OUT, nameof(CommonErrors.USER_LOCKED_OUT))
            : BrirariaSignInResult.Success());
    }
}
