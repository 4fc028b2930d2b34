/*
 * Creates a new RSA key pair sized by the RS algorithm type and wraps it in a disposable security
 * key.
 */
using System.Security.Cryptography;
using Briraria.Platform.Identity.Enums;
using Briraria.Platform.Identity.Localization;

namespace Briraria.Platform.Identity.JwtSecurityKey;

public static class RsaKeyGenerator
{
    public static DisposableRsaSecurityKey GenerateKeys(SigningAlgorithmType algType)
    {
        var keySizeInBits = GetKeySizeInBitsByAlgorithm(algType);
        var rsa = new RSACryptoServiceProvider(keySizeInBits);
        return new DisposableRsaSecurityKey(rsa);
    }
    
    /// <summary>
    /// Key size grows with the hash size: RS256 gets 2048 bits, RS384 gets 3072 and RS512 gets
    /// 4096; other types throw NotImplementedException.
    /// </summary>
    private static int GetKeySizeInBitsByAlgorithm(SigningAlgorithmType algType) => algType switch
    {
        SigningAlgorithmType.RS256 => 2048,
        SigningAlgorithmType.RS384 => 3072,
        SigningAlgorithmType.RS512 => 4096,
        _ => throw new NotImplementedException(string.Format(CommonErrors.SIGN_ALG_NOT_IMPLEMENTED, algType))
    };
}
