using Briraria.Platform.Identity.Localization;

namespace Briraria.Platform.Identity.Example;

/// <summary>
/// Sign-in with database sessions that refuses a blocked user.
/// </summary>
public class ExampleIdentityManager(
    IUserManager<ExampleUser, long> userManager,
    BrirariaIdentityManagerDependencies deps,
    ISessionManager<ExampleSession, long> sessionManager)
    : BrirariaIdentityManagerSession<ExampleUser, long, ExampleSession, long>(userManager, deps, sessionManager)
{
    protected override Task<BrirariaSignInResult> ValidateLoginAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(UserManager.CurrentUser!.IsBlocked
            ? BrirariaSignInResult.Fail(CommonErrors.USER_LOCKED_OUT, nameof(CommonErrors.USER_LOCKED_OUT))
            : BrirariaSignInResult.Success());
    }
}
