/*
 * Checks that a new password contains at least the number of digits set in the "Default"
 * PasswordPolicyCfg, using a default-constructed config when none is stored. The result carries
 * the formatted rule description whether it passes or fails.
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
    public class PasswordNumberOfDigitsRule : IPasswordPolicyRule
    {
        private IAppSettingsService _appSettingsService;
        public const string RuleName = "NumberOfDigitsRule";

        public PasswordNumberOfDigitsRule(IAppSettingsService appSettingsService)
        {
            _appSettingsService = appSettingsService;
        }
        public async Task<CheckPasswordRuleResult> CheckRuleAsync(CheckData checkData, CancellationToken cancellationToken = default)
        {
            // Missing or whitespace-only passwords throw BusinessLogicException rather than
            // producing a Fail.
            if (String.IsNullOrWhiteSpace(checkData.NewPassword))
            {
                throw new BusinessLogicException(CommonErrors.PASSWORD_POLICY_NEWPASSWORD_MISSED);
            }
            
            var passwordPolicyCfg = await _appSettingsService.GetAsync<PasswordPolicyCfg>("Default", cancellationToken);
            passwordPolicyCfg ??= new PasswordPolicyCfg();
            var ruleDescription = string.Format(CommonErrors.PASSWORD_NUM_OF_DIGITS_RULE, passwordPolicyCfg.RequiredNumOfDigits);

            // A required count of 0 disables the rule without scanning the password.
            if (passwordPolicyCfg.RequiredNumOfDigits == 0)
                return CheckPasswordRuleResult.Success(RuleName, ruleDescription);

            var numOfDigits = 0;
            foreach (var c in checkData.NewPassword)
            {
                // Char.IsDigit counts any Unicode decimal digit, not only 0-9.
                if (Char.IsDigit(c))
                {
                    numOfDigits++;
                    // Stops as soon as the count is reached; with 2 required, "a1b2c" succeeds at
                    // '2'.
                    if (numOfDigits >= passwordPolicyCfg.RequiredNumOfDigits)
                    {
                        return CheckPasswordRuleResult.Success(RuleName, ruleDescription);
                    }
                }
            }
            
            return CheckPasswordRuleResult.Fail(RuleName, ruleDescription);

        }
    }
}
