/*
 * Password policy settings: minimum length, required counts of unique characters, digits and
 * non-alphanumerics, a case rule, history limit and blacklist flag.
 */
namespace Briraria.Platform.Settings.Identity;

public class PasswordPolicyCfg {
    /// <summary>
    /// Fallback history limit of one, exposed as a constant.
    /// </summary>
    public const long DefaultPasswordHistoryLimit = 1L;

    public long MinPasswordLength { get; init; }
    public long RequiredNumOfUniqueChars { get; init; }
    public bool IsUpperAndLowercaseRequired { get; init; }
    public long RequiredNumOfDigits { get; init; }
    public long RequiredNumOfNonAlphanumeric { get; init; }
    public long PasswordHistoryLimit { get; init; }
    public bool PasswordBlackList { get; init; }
}
