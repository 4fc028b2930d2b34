/*
 * JWT settings: signing algorithm, token lifetime in minutes and a refresh threshold in minutes.
 */
using Briraria.Platform.Identity.Enums;

namespace Briraria.Platform.Settings.Identity;

public class JwtSigningCfg {
    public SigningAlgorithmType SigningAlgorithmType { get; init; }
    public long ExpireMinutes { get; init; }
    public long RefreshThresholdInMin { get; init; }
}
