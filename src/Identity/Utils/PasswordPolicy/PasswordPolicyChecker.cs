/*
 * Runs every injected password policy rule against the same CheckData and collects one result per
 * rule, in enumeration order.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.Identity.Utils.PasswordPolicy
{
    public class PasswordPolicyChecker : IPasswordPolicyChecker
    {
        private IEnumerable<IPasswordPolicyRule> _passwordPolicyRules;
        public PasswordPolicyChecker(IEnumerable<IPasswordPolicyRule> passwordPolicyRules)
        {
            _passwordPolicyRules = passwordPolicyRules;
        }
        
        public async Task<List<CheckPasswordRuleResult>> CheckPasswordPolicyAsync(CheckData checkData, CancellationToken cancellationToken = default)
        {
            var results = new List<CheckPasswordRuleResult>();
            // Rules are awaited one at a time, and a Fail does not stop later rules. An exception
            // from any rule, such as a missing new password, ends the loop and propagates.
            foreach (var passwordPolicyRule in _passwordPolicyRules)
            {
                results.Add(await passwordPolicyRule.CheckRuleAsync(checkData, cancellationToken));
            }

            return results;
        }
    }
}
