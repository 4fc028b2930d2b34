/*
 * Checks that a new password contains at least the configured number of distinct characters. The
 * count comes from the "Default" PasswordPolicyCfg, or a default-constructed config when none is
 * stored. The result always carries the formatted description.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Identity.Localization;
using Briraria.Platform.Settings.Identity;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Platform.Identity.Utils.PasswordPolicy
{
    public class PasswordNumberOfUniqueCharsRule : IPasswordPolicyRule
    {
        private IAppSettingsService _appSettingsService;
        public const string RuleName = "NumberOfUniqueCharactersRule";

        public PasswordNumberOfUniqueCharsRule(IAppSettingsService appSettingsService)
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
            var ruleDescription = string.Format(CommonErrors.PASSWORD_NUM_OF_UNIQUE_CHARS_RULE, passwordPolicyCfg.RequiredNumOfUniqueChars);

            // A required count of 0 disables the rule without scanning the password.
            if (passwordPolicyCfg.RequiredNumOfUniqueChars == 0)
                return CheckPasswordRuleResult.Success(RuleName, ruleDescription);
            
           
            // Holds each distinct character seen so far; char equality is ordinal, so 'a' and 'A'
            // count separately.
            var uniqueCharacters = new List<char>();

            foreach (var c in checkData.NewPassword)
            {
                if(!uniqueCharacters.Contains(c))
                {
                    uniqueCharacters.Add(c);
                    // Returns once the distinct count reaches the requirement; with 3 required,
                    // "aabbc" succeeds at 'c'.
                    if (uniqueCharacters.Count >= passwordPolicyCfg.RequiredNumOfUniqueChars)
                    {
                        return CheckPasswordRuleResult.Success(RuleName, ruleDescription);
                    }
                }
            }
            // Reached only when the whole password has fewer distinct characters than required,
            // e.g. "aaab" with 2 against 3.
            return CheckPasswordRuleResult.Fail(RuleName, ruleDescription);

        }
    }
}
