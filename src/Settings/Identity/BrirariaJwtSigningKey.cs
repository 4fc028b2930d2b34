/*
 * One JWT signing key entry: the secret key, its expiration date and its signing algorithm.
 */
using Briraria.Platform.AppSettings.Abstractions;
using Briraria.Platform.Identity.Enums;

namespace Briraria.Platform.Settings.Identity;

public class BrirariaJwtSigningKey {
    public Secret Key { get; init; } = null!;
    public DateTime ExpirationDate { get; init; }
    public SigningAlgorithmType SigningAlgorithmType { get; init; }
}
