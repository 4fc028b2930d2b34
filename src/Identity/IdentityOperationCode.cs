/*
 * String codes naming identity operations: login, logout and password change.
 */
namespace Briraria.Platform.Identity;

public static class IdentityOperationCode
{
    public const string LOGIN = "Login";

    public const string LOGOUT = "Logout";

    public const string CHANGE_PASSWORD = "ChangePassword";
}
