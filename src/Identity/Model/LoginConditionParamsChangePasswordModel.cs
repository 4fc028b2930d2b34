/*
 * Login parameters for a password change, adding the new and the old password.
 */
namespace Briraria.Platform.Identity.Model;

public class LoginConditionParamsChangePasswordModel : LoginConditionParamsModelBase
{
    public string? Password { get; set; }
        
    public string? OldPassword { get; set; }
}
