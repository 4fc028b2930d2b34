/*
 * Contract for logging the outcomes and errors of identity operations for a user.
 */
namespace Briraria.Platform.Identity;

/// <summary>
/// Identity manager logging service interface.
/// </summary>
public interface IBrirariaIdentityManagerLogging
{
    /// <summary>
    /// Records an operation code for a user; isRegularSession defaults to false.
    /// </summary>
    Task WriteToLogAsync(string code,
                                 string userName,
                                 bool isRegularSession = false,
                                 CancellationToken cancellationToken = default);

    /// <summary>
    /// Error variant that carries the exception plus a separate message and error code.
    /// </summary>
    Task WriteErrorToLogAsync(string code,
                                      string userName,
                                      Exception ex,
                                      string errorMessage,
                                      string errorCode,
                                      CancellationToken cancellationToken = default);
}
