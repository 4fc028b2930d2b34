/*
 * Outcome of a password-expiry check: valid, invalid, or no access.
 */
namespace Briraria.Platform.Identity;

public enum CheckPasswordExpiredResult
{
    Valid,
    Invalid,
    NoAccess,
}
