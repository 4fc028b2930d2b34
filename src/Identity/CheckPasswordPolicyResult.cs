/*
 * Immutable outcome of a password policy check, holding a success flag and an optional message,
 * created through the Success and Fail factories.
 */
namespace Briraria.Platform.Identity;

public class CheckPasswordPolicyResult {
    /// <summary>
    /// Пароль подошел по критериям
    /// </summary>
    public bool IsSuccess { get; }

    /// <summary>
    /// Комментарий
    /// </summary>
    public string? Message { get; }

    internal CheckPasswordPolicyResult(bool isSuccess, string? message = null) {
        IsSuccess = isSuccess;
        Message = message;
    }

    public static CheckPasswordPolicyResult Success() {
        return new CheckPasswordPolicyResult(true);
    }

    /// <summary>
    /// A failure carries the given message, while Success leaves Message null.
    /// </summary>
    public static CheckPasswordPolicyResult Fail(string message) {
        return new CheckPasswordPolicyResult(false, message);
    }
}
