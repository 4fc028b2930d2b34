/*
 * Reads every OpenIdSettings entry from app settings and returns the entries under their original
 * keys, each cast to RemoteAuthSettings.
 */
namespace Briraria.Platform.Identity;

using System.Collections.Generic;
using System.Threading.Tasks;
using Briraria.Platform.AppSettings;
using Briraria.Platform.AppSettings.Abstractions;
using Briraria.Platform.Identity.Enums;
using Briraria.Platform.Settings.Identity;

internal class OpenIdSettingsExtractor(IAppSettingsService appSettingsService) : IRemoteSettingsExtractor
{
    private readonly IAppSettingsService _appSettingsService = appSettingsService;

    /// <summary>
    /// Извлечь настройки OpenId
    /// </summary>
    public async Task<Dictionary<string, RemoteAuthSettings>> GetAsync(CancellationToken cancellationToken = default)
    {
        var valuesDict = await _appSettingsService.GetListAsync<OpenIdSettings>(cancellationToken);
        // Keys pass through unchanged, and each value is cast to RemoteAuthSettings.
        return valuesDict.ToDictionary(p => p.Key, p => (RemoteAuthSettings)p.Value);
    }
}
