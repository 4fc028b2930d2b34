/*
 * Settings with a single flag that turns OS authentication off.
 */
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.Settings.Identity;

public class OSIdentityCfg {
    public bool OSAuthDisabled { get; init; }
}
