using System.Security.Claims;

namespace Briraria.Platform.Identity;

/// <summary>
/// Интерфейс менеджера пользователя.
/// </summary>
public interface IUserManager<TUser, TUserId>
{
    /// <summary>
    /// Gets the current loaded user in the manager.
    /// </summary>
    TUser? CurrentUser { get; }

    /// <summary>
    /// Loads a user from storage by the user name.
    /// </summary>
    /// <param name="userName">User name to load.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>True if successfully loaded the user, otherwise false as a <see cref="Task"/> result.</returns>
    Task<bool> LoadUserByUserNameAsync(string? userName, CancellationToken cancellationToken = default);
    
	/// <summary>
    /// Loads a user from storage by external provider.
    /// </summary>
    /// <param name="externalId">User identificator at external provider.</param>
    /// <param name="externalProvider">User identificator at external provider.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>True if successfully loaded the user, otherwise false as a <see cref="Task"/> result.</returns>
    Task<bool> LoadUserByExternalIdAsync(string externalId, string externalProvider, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets user claims.
    /// </summary>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>A ICollection of <see cref="Claim"/> as a <see cref="Task"/> result.</returns>
    Task<ICollection<Claim>> UserClaimsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Получить идентификатор пользователя.
    /// </summary>
    TUserId GetUserId();

    /// <summary>
    /// Получить логин/имя пользователя.
    /// </summary>
    string? GetUserName();

    /// <summary>
    /// Убедиться, что пользователь загружен
    /// </summary>
    void ThrowIfUserNotLoaded();

    /// <summary>
    /// Checks if user`s password is expired.
    /// </summary>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>True if password is expired, otherwise false as a <see cref="Task"/> result.</returns>
    Task<CheckPasswordExpiredResult> CheckPasswordExpiredAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Checks if user`s password is correct.
    /// </summary>
    /// <param name="password">Password of user.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>True if password is correct, otherwise false as a <see cref="Task"/> result.</returns>
    Task<CheckPasswordResult> CheckPasswordAsync(string? password, CancellationToken cancellationToken = default);
    /// <summary>
    /// Checks if user`s new password fits password policy.
    /// </summary>
    /// <param name="newPassword">Newpassword of user.</param>
    /// <param name="oldPassword">Old passwordk of user.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>A collection of <see cref="CheckPasswordRuleResult"/> records as a <see cref="Task"/> result.</returns>
    Task<CheckPasswordPolicyResult> CheckPasswordPolicyAsync(string? newPassword, string? oldPassword, CancellationToken cancellationToken = default);
    /// <summary>
    /// Increases count of login attempts if login failed.
    /// </summary>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Task.</returns>
    Task IncreaseLoginAttemptsAndBlockAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Resets count of login attempts if login succeeded.
    /// </summary>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Task.</returns>
    Task ResetLoginAttemptsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Sets new password for user and checks if new password fits password policy.
    /// </summary>
    /// <param name="password">New password of user.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Task.</returns>
    Task SetPasswordAsync(string password, CancellationToken cancellationToken = default);
}
