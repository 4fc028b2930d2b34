using Briraria.Platform.Settings.Identity;

namespace Briraria.Platform.Identity.Extensions;

/// <summary>
/// Extensions methods for <see cref="RemoteAuthSettings"/>.
/// </summary>
public static class RemoteAuthSettingsExtensions
{
    /// <summary>
    /// Extension to get the range of <see cref="RemoteAuthSettings"/> from <see cref="IRemoteSettingsExtractor"/> collection. 
    /// </summary>
    /// <param name="remoteAuthSettingsExtractors">The range of <see cref="IRemoteSettingsExtractor"/>.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    /// <returns>A range of <see cref="RemoteAuthSettings"/> as a <see cref="Task"/> result.</returns>
    public static async Task<Dictionary<string, RemoteAuthSettings>> GetAsync(
        this IEnumerable<IRemoteSettingsExtractor> remoteAuthSettingsExtractors,
        CancellationToken cancellationToken = default)
    {
        // Extractors run one after another in enumeration order, and each result is merged into
        // this dictionary.
        Dictionary<string, RemoteAuthSettings> result = [];

        foreach (var extractor in remoteAuthSettingsExtractors)
        {
            var remoteAuthSettingsByName = await extractor.GetAsync(cancellationToken);
            foreach (var item in remoteAuthSettingsByName)
            {
                // Add throws on a duplicate key, so a settings name must be unique across all
                // extractors.
                result.Add(item.Key, item.Value);
            }
        }
        return result;
    }
}
