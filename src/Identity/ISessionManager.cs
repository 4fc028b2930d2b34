using System.Security.Claims;

namespace Briraria.Platform.Identity;

/// <summary>
/// Interface for session management.
/// </summary>
public interface ISessionManagerBase
{
    /// <summary>
    /// Creates a session for the user.
    /// </summary>
    /// <param name="principal">An instance of <see cref="ClaimsPrincipal"/>.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>An instance of <see cref="SessionCreateResult"/> as a task result.</returns>
    Task<SessionCreateResult> CreateSessionAsync(ClaimsPrincipal principal, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes the session for the user.
    /// </summary>
    /// <param name="sid">Session ID.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Task.</returns>
    Task RemoveSessionBySidAsync(string sid, CancellationToken cancellationToken = default);
    /// <summary>
    /// Updates session activity time.
    /// </summary>
    /// <param name="sid">Session ID.</param>
    /// <param name="principal">Claims principal.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Task.</returns>
    Task UpdateSessionActivityBySidAsync(string sid, ClaimsPrincipal principal, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets user claims by the session ID.
    /// </summary>
    /// <param name="sid">Session ID.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>A collection of <see cref="Claim"/> as a <see cref="Task"/> result.</returns>
    Task<IEnumerable<Claim>> GetClaimsAsync(string sid, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets SID the session ID.
    /// </summary>
    /// <param name="sessionId">Session ID.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>SID string as a <see cref="Task"/> result.</returns>
    Task<string?> GetSidBySessionIdAsync(string sessionId, CancellationToken cancellationToken = default);
}

/// <summary>
/// Интерфейс для реализации сущности авторизированной сессии.
/// </summary>
public interface ISessionManager<TSession, TSessionId> : ISessionManagerBase
{
    /// <summary>
    /// Removes the session for the user.
    /// </summary>
    /// <param name="session">Entiy <see cref="TSession"/>.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Task.</returns>
    Task RemoveSessionAsync(TSession? session, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets a sesion by session ID.
    /// </summary>
    /// <param name="sessionId">Session ID.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Instance of <see cref="TSession"/> as a <see cref="Task"/> result.</returns>
    Task<TSession?> GetSessionAsync(TSessionId sessionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets a session by <see cref="SID"/>.
    /// </summary>
    /// <param name="sid"><see cref="SID"/>.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Instance of <see cref="TSession"/> as a <see cref="Task"/> result.</returns>
    Task<TSession?> GetSessionBySidAsync(string sid, CancellationToken cancellationToken = default);
    /// <summary>
    /// Updates session activity time.
    /// </summary>
    /// <param name="session">A session of user.</param>
    /// <param name="principal">Claims principal.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Task.</returns>
    Task UpdateSessionActivityAsync(TSession session, ClaimsPrincipal principal, CancellationToken cancellationToken = default);
    /// <summary>
    /// Checks if the session is expired.
    /// </summary>
    /// <param name="session">A session of user.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>True if session is expired, otherwise false as a <see cref="Task"/> result.</returns>
    Task<bool> IsSessionExpiredAsync(TSession session, CancellationToken cancellationToken = default);
    /// <summary>
    /// Get a valid session for the user.
    /// </summary>
    /// <param name="sessionId">Session ID.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>Instance of <see cref="TSession"/> as a <see cref="Task"/> result.</returns>
    Task<TSession?> GetValidSessionAsync(TSessionId sessionId, CancellationToken cancellationToken = default);
}
