namespace Briraria.Platform.Identity;

/// <summary>
/// Interface for <see cref="IOSIdentityChecker"/>.
/// </summary>
public interface IOSIdentityChecker
{
    /// <summary>
    /// Gets a UserPrincipalName of a user by the SamAccountName.
    /// </summary>
    /// <param name="userName">A SamAccountName of user.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>A UserPrincipalName of the user as a <see cref="Task"/> result.</returns>
    Task<string> GetUserPrincipalNameAsync(string? userName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a user with the UserPrincipalName exists.
    /// </summary>
    /// <param name="userPrincipalName">A UserPrincipalName of user.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>True if user exists, otherwise false as a <see cref="Task"/> result.</returns>
    Task<bool> IsUserValidAsync(string? userPrincipalName, CancellationToken cancellationToken = default);
}
