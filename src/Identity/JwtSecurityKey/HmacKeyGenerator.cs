/*
 * Generates a random HMAC key whose length in bits equals the hash size of the chosen HS
 * algorithm.
 */
using System.Security.Cryptography;
using Briraria.Platform.Identity.Enums;
using Briraria.Platform.Identity.Localization;
using Microsoft.IdentityModel.Tokens;

namespace Briraria.Platform.Identity.JwtSecurityKey;

public static class HmacKeyGenerator
{
    public static SymmetricSecurityKey GenerateKey(SigningAlgorithmType algType)
    {
        var keySizeInBits= GetKeySizeInBitsByAlgorithm(algType);
        // Bits become bytes here: HS384 gives 384 / 8 = 48 key bytes, and HS512 gives 64.
        var key = new byte[keySizeInBits / 8];
        // The bytes come from the cryptographic random generator, which is disposed once it has
        // filled the key.
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(key);
            return new SymmetricSecurityKey(key);
        }
    }

    private static int GetKeySizeInBitsByAlgorithm(SigningAlgorithmType algType) => algType switch
    {
        SigningAlgorithmType.HS256 => 256,
        SigningAlgorithmType.HS384 => 384,
        SigningAlgorithmType.HS512 => 512,
        _ => throw new NotImplementedException(string.Format(CommonErrors.SIGN_ALG_NOT_IMPLEMENTED, algType))
    };
}
