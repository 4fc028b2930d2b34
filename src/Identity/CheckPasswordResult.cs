/*
 * Outcome of a password check: valid, invalid, or no password.
 */
namespace Briraria.Platform.Identity;

public enum CheckPasswordResult
{
    Valid,
    Invalid,
    NoPassword
}
