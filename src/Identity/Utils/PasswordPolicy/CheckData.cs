/*
 * Carries the new and old passwords and a user id as init-only input to the password policy rules.
 */
using Briraria.Platform.Identity.Localization;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Platform.Identity.Utils.PasswordPolicy
{
    public class CheckData
    {
        public string NewPassword { get; init; }
        public string OldPassword { get; init; }
        
        public string UserId { get; init; }

    }
}
