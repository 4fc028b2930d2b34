/*
 * Backs the database user manager with ExampleUser rows. Users are found by login name or by
 * external id and provider. The other members read and write the fields of CurrentUser, so a user
 * must be set first. The base class's default login-attempt logic is kept, with its counter and
 * block flag stored in FailedAttempts and IsBlocked. A new password is checked against the
 * password policy, then hashed and given an expiry date taken from the system identity settings.
 */
using Briraria.Platform.Identity.Utils;
using Briraria.Platform.Identity.Utils.PasswordPolicy;
using Briraria.Platform.Settings.Identity;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Identity.Example;

public class ExampleUserManager(UserManagerDbDependencies dbDeps, ExampleDbContext db, IPasswordPolicyChecker passwordPolicyChecker)
    : UserManagerBaseDb<ExampleUser, long>(dbDeps)
{
    protected override DbContext DbContext => db;

    protected override bool UseDefaultLoginAttemptsLogic => true;

    /// <summary>
    /// These setters change only the entity; nothing in them saves it.
    /// </summary>
    protected override long LoginAttempts
    {
        get => CurrentUser!.FailedAttempts;
        set => CurrentUser!.FailedAttempts = value;
    }

    protected override bool IsBlocked
    {
        get => CurrentUser!.IsBlocked;
        set => CurrentUser!.IsBlocked = value;
    }

    public override long GetUserId() => CurrentUser!.Id;

    public override string GetUserName() => CurrentUser!.Login;

    protected override string? GetPwdHash() => CurrentUser!.PasswordHash;

    protected override string? GetRealDbLogin() => CurrentUser!.DbLogin;

    protected override Task<ExampleUser?> GetUserByUserNameAsync(string userName, CancellationToken cancellationToken = default)
    {
        // The unique index on Login in ExampleDbContext allows at most one match.
        return db.Users.FirstOrDefaultAsync(p => p.Login == userName, cancellationToken);
    }

    protected override Task<ExampleUser?> GetUserByExternalIdAsync(string externalId, string externalProvider, CancellationToken cancellationToken = default)
    {
        // Both id and provider must match. Nothing enforces uniqueness here, so the first matching
        // row is taken.
        return db.Users.FirstOrDefaultAsync(p => p.ExternalId == externalId && p.ExternalProvider == externalProvider, cancellationToken);
    }

    protected override Task<DateTime?> GetPasswordDateAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(CurrentUser!.PasswordDate);
    }

    protected override async Task ResetLoginAttemptsInnerAsync(CancellationToken cancellationToken = default)
    {
        // The reset is saved at once, together with any other pending changes in the context.
        CurrentUser!.FailedAttempts = 0;
        await db.SaveChangesAsync(cancellationToken);
    }

    public override async Task<CheckPasswordPolicyResult> CheckPasswordPolicyAsync(string newPassword, string? oldPassword, CancellationToken cancellationToken = default)
    {
        // OldPassword is passed with !, so a null old password reaches the checker as null.
        var results = await passwordPolicyChecker.CheckPasswordPolicyAsync(
            new CheckData { NewPassword = newPassword, OldPassword = oldPassword!, UserId = GetUserId().ToString() }, cancellationToken);
        // The descriptions of all failed rules are joined with a space, so "Too short." and "No
        // digit." become "Too short. No digit.".
        var failed = results.Where(p => !p.IsSuccess).Select(p => p.Description).ToList();
        return failed.Count == 0 ? CheckPasswordPolicyResult.Success() : CheckPasswordPolicyResult.Fail(string.Join(" ", failed));
    }

    protected override async Task SetPasswordInnerAsync(string password, CancellationToken cancellationToken = default)
    {
        // Reads the "Default" instance; when the settings or MaxPasswordAge are missing, the age
        // counts as 0.
        var systemIdentityCfg = await AppSettingsService.GetAsync<SystemIdentityCfg>("Default", cancellationToken);
        var maxPasswordAge = systemIdentityCfg?.MaxPasswordAge ?? 0;
        CurrentUser!.PasswordHash = PasswordHashHelper.NewDbHash(password);
        // With MaxPasswordAge 90, the password must be changed 90 days after the database's
        // current time. With 0, PasswordDate is null and no change is forced.
        CurrentUser.PasswordDate = maxPasswordAge > 0 ? (await DbDateTime.UtcNowAsync(cancellationToken)).AddDays(maxPasswordAge) : null;
        await db.SaveChangesAsync(cancellationToken);
    }
}
