using Briraria.Platform.Settings.Identity;

namespace Briraria.Platform.Identity;

/// <summary>
/// Interface to extract remote server configurtion for authentication.
/// </summary>
public interface IRemoteSettingsExtractor
{
    /// <summary>
    /// Extracts remote server configuration for authentication asynchronously.
    /// </summary>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>A collection of <see cref="RemoteAuthSettings"/> as a <see cref="Task"/> result.</returns>
    Task<Dictionary<string, RemoteAuthSettings>> GetAsync(CancellationToken cancellationToken = default);
}
