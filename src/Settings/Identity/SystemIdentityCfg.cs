/*
 * System login settings: failed-attempt limit, lockout duration, minimum and maximum password age,
 * and flags for lockout scope and password changes.
 */
namespace Briraria.Platform.Settings.Identity;

public class SystemIdentityCfg {
    /// <summary>
    /// Fallback values of fifteen attempts and one lockout minute, exposed as constants.
    /// </summary>
    public const long DefaultMaxFailedAccessAttempts = 15L;
    public const long DefaultLockoutMinutes = 1L;

    public long MaxFailedAccessAttempts { get; init; }
    public long MaxPasswordAge { get; init; }
    public bool LockSystemAuthenticationOnly { get; init; }
    public long LockoutMinutes { get; init; }
    public bool DenyUserPasswordChange { get; init; }
    public long MinPasswordAge { get; init; }
}
