/*
 * Contract for a single password policy rule that is checked asynchronously against the check
 * data.
 */
namespace Briraria.Platform.Identity.Utils.PasswordPolicy;

public interface IPasswordPolicyRule
{
    Task<CheckPasswordRuleResult> CheckRuleAsync(CheckData checkData, CancellationToken cancellationToken);
}
