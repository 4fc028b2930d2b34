/*
 * A password policy rule that passes only when the new password has at least one uppercase and one
 * lowercase letter, unless the 'Default' PasswordPolicyCfg settings turn the requirement off.
 */
using Briraria.Platform.AppSettings;
using Briraria.Platform.Identity.Localization;
using Briraria.Platform.Settings.Identity;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Platform.Identity.Utils.PasswordPolicy;

public class PasswordUpperAndLowercaseRule : IPasswordPolicyRule
{
    public const string RuleName = "UpperAndLowercaseRule";
    private IAppSettingsService _appSettingsService;

    public PasswordUpperAndLowercaseRule(IAppSettingsService appSettingsService)
    {
        _appSettingsService = appSettingsService;
    }
    
    public async Task<CheckPasswordRuleResult> CheckRuleAsync(CheckData checkData,
        CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace-only new password throws a BusinessLogicException instead of
        // returning a failed result.
        if (string.IsNullOrWhiteSpace(checkData.NewPassword))
        {
            throw new BusinessLogicException(CommonErrors.PASSWORD_POLICY_NEWPASSWORD_MISSED);
        }
        var passwordPolicyCfg = await _appSettingsService.GetAsync<PasswordPolicyCfg>("Default",cancellationToken);
        // When no settings are stored, a default-constructed config is used, and its
        // IsUpperAndLowercaseRequired value decides whether the check runs.
        passwordPolicyCfg ??=  new PasswordPolicyCfg();
        var message = CommonErrors.PASSWORD_UPPER_AND_LOWERCASE_RULE;
        
        // Success and failure carry the same rule message, so a caller can show the requirement
        // either way.
        if(passwordPolicyCfg.IsUpperAndLowercaseRequired == false)
            return CheckPasswordRuleResult.Success(RuleName, message);
        
        bool hasUpper = false;
        bool hasLower = false;
        
        foreach (char c in checkData.NewPassword)
        {
            // Non-letters are skipped, and IsUpper and IsLower follow Unicode categories, so a
            // password like 'Жж1' also passes.
            if (char.IsLetter(c))
            {
                if (!hasUpper && char.IsUpper(c))
                {
                    hasUpper = true;
                }
                else if (!hasLower && char.IsLower(c))
                {
                    hasLower = true;
                }

                // Если найдены и большие, и маленькие буквы, можно прекратить проверку
                if (hasUpper && hasLower)
                {
                    return CheckPasswordRuleResult.Success(RuleName,message);
                }
            }
        }

        // This is reached when the loop ends without finding both cases, so 'abc123' fails because
        // it has no uppercase letter.
        return CheckPasswordRuleResult.Fail(RuleName,message);
    }
}
