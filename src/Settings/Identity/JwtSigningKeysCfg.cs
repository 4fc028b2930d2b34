/*
 * Init-only settings holding the configured list of JWT signing keys.
 */
namespace Briraria.Platform.Settings.Identity;

public class JwtSigningKeysCfg {
    public IReadOnlyList<BrirariaJwtSigningKey> SigningKeys { get; init; } = null!;
}
