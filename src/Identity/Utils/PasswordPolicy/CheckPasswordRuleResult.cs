/*
 * Immutable outcome of one password policy rule: whether it passed, the rule name and an optional
 * description. The private constructor forces creation through Success or Fail, so a failure
 * always carries a description while a success may leave it null.
 */
namespace Briraria.Platform.Identity.Utils.PasswordPolicy
{
    public class CheckPasswordRuleResult
    {
        public bool IsSuccess { get; }
        public string Name { get; }
        public string Description { get; }

        private CheckPasswordRuleResult(bool isSuccess, string name, string description = null)
        {
            IsSuccess = isSuccess;
            Name = name;
            Description = description;
        }

        public static CheckPasswordRuleResult Success(string name)
        {
            return new CheckPasswordRuleResult(true, name);
        }
        
        public static CheckPasswordRuleResult Success(string name, string description)
        {
            return new CheckPasswordRuleResult(true, name, description);
        }
        
        public static CheckPasswordRuleResult Fail(string name, string description)
        {
            return new CheckPasswordRuleResult(false, name, description);
        }
    }
}
