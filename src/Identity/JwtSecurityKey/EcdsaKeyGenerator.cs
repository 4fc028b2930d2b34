/*
 * Creates a new ECDsa key pair on the curve that matches an ES algorithm type and wraps it in a
 * disposable security key.
 */
using System.Security.Cryptography;
using Briraria.Platform.Identity.Enums;
using Briraria.Platform.Identity.Localization;

namespace Briraria.Platform.Identity.JwtSecurityKey;

public static class EcdsaKeyGenerator
{
    public static DisposableECDsaSecurityKey GenerateKeys(SigningAlgorithmType algType)
    {
        var curve = GetByAlgorithm(algType);
        var ecdsa = ECDsa.Create(curve);
        
        return new DisposableECDsaSecurityKey(ecdsa);
    }

    /// <summary>
    /// ES512 maps to the P-521 curve, not a 512-bit one, because that is the curve the ES512 JWS
    /// algorithm uses; any type that is not ES throws NotImplementedException.
    /// </summary>
    private static ECCurve GetByAlgorithm(SigningAlgorithmType algType) => algType switch
    {
        SigningAlgorithmType.ES256 => ECCurve.NamedCurves.nistP256,
        SigningAlgorithmType.ES384 => ECCurve.NamedCurves.nistP384,
        SigningAlgorithmType.ES512 => ECCurve.NamedCurves.nistP521,
        _ => throw new NotImplementedException(string.Format(CommonErrors.SIGN_ALG_NOT_IMPLEMENTED,algType))
    };
}
