/*
 * Contract that checks password data against the policy and returns a list of rule results.
 */
namespace Briraria.Platform.Identity.Utils.PasswordPolicy;

public interface IPasswordPolicyChecker
{
    Task<List<CheckPasswordRuleResult>> CheckPasswordPolicyAsync(CheckData checkData, CancellationToken cancellationToken = default);
}
