/*
 * Validates SystemIdentityCfg settings before they are stored. Only MaxFailedAccessAttempts is
 * checked, and a value outside 1 to 15 is rejected with a coded business-logic error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Briraria.Platform.Settings.Identity;

namespace Briraria.Platform.Identity;

internal class SystemIdentityCfgChecker : IAppSettingsChecker
{
    /// <summary>
    /// Accepts only the SystemIdentityCfg type, so CheckAsync runs for no other settings class.
    /// </summary>
    public bool CanCheck(System.Type type, MutationContext context)
    {
        return type == typeof(SystemIdentityCfg);
    }

    public Task CheckAsync(System.Type type, List<PlatformEntityEntry<IAppSettings>> appSettings, MutationContext context)
    {
        var maxFailedAccessAttempts = appSettings.FirstOrDefault(p => p.Entity.Property == nameof(SystemIdentityCfg.MaxFailedAccessAttempts));
        // A mutation that does not touch MaxFailedAccessAttempts passes unchanged.
        if (maxFailedAccessAttempts == null)
        {
            return Task.CompletedTask;
        }

        var val = long.Parse(maxFailedAccessAttempts.Entity.Value);
        // Both bounds are inclusive: 1 and 15 pass, while 0 and 16 throw.
        if (val < 1 || val > 15)
        {
            var exception = new BusinessLogicException(Localization.CommonErrors.SystemIdentityCfg_InvalidMaxFailedAccessAttempts);
            // The error code is the resource key's name, independent of the localized message
            // text.
            exception.SetCode(nameof(Localization.CommonErrors.SystemIdentityCfg_InvalidMaxFailedAccessAttempts));
            throw exception;
        }
        return Task.CompletedTask;
    }
}
