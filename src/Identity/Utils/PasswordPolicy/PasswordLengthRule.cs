/*
 * Checks that a new password reaches the minimum length read from the "Default" PasswordPolicyCfg.
 * A default-constructed config is used when none is stored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Identity.Localization;
using Briraria.Platform.Settings.Identity;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Platform.Identity.Utils.PasswordPolicy
{
    public class PasswordLengthRule : IPasswordPolicyRule
    {
        private IAppSettingsService _appSettingsService;
        public const string RuleName = "LengthRule";

        public PasswordLengthRule(IAppSettingsService appSettingsService)
        {
            _appSettingsService = appSettingsService;
        }
        public async Task<CheckPasswordRuleResult> CheckRuleAsync(CheckData checkData, CancellationToken cancellationToken = default)
        {
            // A null, empty or whitespace-only password is rejected with an exception instead of a
            // Fail result.
            if (String.IsNullOrWhiteSpace(checkData.NewPassword))
            {
                throw new BusinessLogicException(CommonErrors.PASSWORD_POLICY_NEWPASSWORD_MISSED);
            }

            var passwordPolicyCfg = await _appSettingsService.GetAsync<PasswordPolicyCfg>("Default", cancellationToken);
            passwordPolicyCfg ??= new PasswordPolicyCfg();
            // The description is built before the check so both Success and Fail carry the
            // formatted rule text.
            var ruleDescription = string.Format(CommonErrors.PASSWORD_LENGTH_RULE, passwordPolicyCfg.MinPasswordLength);
            
            // A minimum of 0 turns the rule off. Otherwise, with a minimum of 8, "abcdefgh" (8
            // characters) passes and "abcdefg" fails.
            return ( passwordPolicyCfg.MinPasswordLength == 0 || checkData.NewPassword.Length >= passwordPolicyCfg.MinPasswordLength) 
                ? CheckPasswordRuleResult.Success(RuleName, ruleDescription) 
                : CheckPasswordRuleResult.Fail(RuleName, ruleDescription);

        }
    }
}
