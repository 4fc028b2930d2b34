/*
 * Checks that a new password has at least the configured number of characters that are neither
 * letters nor digits. The count comes from the "Default" PasswordPolicyCfg, or a
 * default-constructed config when none is stored. The result always carries the formatted
 * description.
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
    public class PasswordNumberOfNonAlphanumericRule : IPasswordPolicyRule
    {
        private IAppSettingsService _appSettingsService;
        public const string RuleName = "NumberOfNonAlphanumericRule";

        public PasswordNumberOfNonAlphanumericRule(IAppSettingsService appSettingsService)
        {
            _appSettingsService = appSettingsService;
        }
        public async Task<CheckPasswordRuleResult> CheckRuleAsync(CheckData checkData, CancellationToken cancellationToken = default)
        {
            // Missing or whitespace-only passwords throw instead of returning Fail.
            if (String.IsNullOrWhiteSpace(checkData.NewPassword))
            {
                throw new BusinessLogicException(CommonErrors.PASSWORD_POLICY_NEWPASSWORD_MISSED);
            }
            
            var passwordPolicyCfg = await _appSettingsService.GetAsync<PasswordPolicyCfg>("Default", cancellationToken);
            passwordPolicyCfg ??= new PasswordPolicyCfg();
            var ruleDescription = string.Format(CommonErrors.PASSWORD_NUM_OF_NON_ALPHANUMERIC_RULE, passwordPolicyCfg.RequiredNumOfNonAlphanumeric);

            // A required count of 0 disables the rule without scanning the password.
            if (passwordPolicyCfg.RequiredNumOfNonAlphanumeric == 0)
                return CheckPasswordRuleResult.Success(RuleName, ruleDescription);

            var numOfNonAlphanumeric = 0;
            foreach (var c in checkData.NewPassword)
            {
                // Anything that is neither Char.IsLetter nor Char.IsDigit counts, including
                // spaces, punctuation and symbols; letters from any alphabet do not.
                if (!Char.IsLetter(c) && !Char.IsDigit(c))
                {
                    numOfNonAlphanumeric++;
                    // Returns as soon as enough are seen; with 2 required, "pa$s!x" succeeds at
                    // '!', while "pa$sx" ends in Fail.
                    if (numOfNonAlphanumeric >= passwordPolicyCfg.RequiredNumOfNonAlphanumeric)
                    {
                        return CheckPasswordRuleResult.Success(RuleName, ruleDescription);
                    }
                }
            }
            
            return CheckPasswordRuleResult.Fail(RuleName, ruleDescription);

        }
    }
}
