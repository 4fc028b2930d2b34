/*
 * Makes and restores signing keys for JWT algorithms: Generate builds a new key together with a
 * text form of it, and ParseToSecurityKey turns that text back into a key for the same algorithm
 * type. HMAC keys are carried as Base64 of the raw bytes, RSA keys as PKCS#1 private-key PEM, and
 * ECDSA keys as SEC1 EC private-key PEM. GetAlgSignature maps the same algorithm types to the
 * identifier strings used for signing. Every switch throws NotImplementedException for a type it
 * does not list.
 */
using System.Security.Cryptography;
using System.Text;
using Briraria.Platform.Identity.Enums;
using Briraria.Platform.Identity.Localization;
using Microsoft.IdentityModel.Tokens;

namespace Briraria.Platform.Identity.JwtSecurityKey;

public static class JwtSecurityKeyHelper
{
    public static (SecurityKey SecurityKey, string Key) Generate(SigningAlgorithmType algType)
    {
        switch (algType)
        {
            case SigningAlgorithmType.HS256:
            case SigningAlgorithmType.HS384:
            case SigningAlgorithmType.HS512:
                var symmetricSecurityKey = HmacKeyGenerator.GenerateKey(algType);
                // The text is Base64 of the key bytes, which ParseToSecurityKey decodes back with
                // FromBase64String.
                return (symmetricSecurityKey, Convert.ToBase64String(symmetricSecurityKey.Key));

            case SigningAlgorithmType.RS256:
            case SigningAlgorithmType.RS384:
            case SigningAlgorithmType.RS512:
                var rsaSecurityKey = RsaKeyGenerator.GenerateKeys(algType);
                // The private-key PEM also carries the public parts, so this string alone is
                // enough to rebuild the key pair.
                return (rsaSecurityKey, rsaSecurityKey.Rsa.ExportRSAPrivateKeyPem());

            case SigningAlgorithmType.ES256:
            case SigningAlgorithmType.ES384:
            case SigningAlgorithmType.ES512:
                var ecdsaSecurityKey = EcdsaKeyGenerator.GenerateKeys(algType);
                // The EC PEM holds the curve along with the key, so ParseToSecurityKey gets the
                // curve back without needing the algorithm type.
                return (ecdsaSecurityKey, ecdsaSecurityKey.ECDsa.ExportECPrivateKeyPem());

            default:
                throw new NotImplementedException(string.Format(CommonErrors.SIGN_ALG_NOT_IMPLEMENTED, algType));
        }
    }
    
    /// <summary>
    /// HMAC and RSA types map to XML signature algorithm URIs, while ECDSA types map to the short
    /// JWS names.
    /// </summary>
    public static string GetAlgSignature(SigningAlgorithmType algType) => algType switch
    {
        SigningAlgorithmType.HS256 => "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256",
        SigningAlgorithmType.HS384 => "http://www.w3.org/2001/04/xmldsig-more#hmac-sha384",
        SigningAlgorithmType.HS512 => "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512",
        SigningAlgorithmType.RS256 => "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
        SigningAlgorithmType.RS384 => "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384",
        SigningAlgorithmType.RS512 => "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512",
        SigningAlgorithmType.ES256 => "ES256",
        SigningAlgorithmType.ES384 => "ES384",
        SigningAlgorithmType.ES512 => "ES512",
        _ => throw new NotImplementedException(string.Format(CommonErrors.SIGN_ALG_NOT_IMPLEMENTED, algType))
    };
    
    public static SecurityKey ParseToSecurityKey(string key, SigningAlgorithmType signingAlgorithmType)
    {
        switch (signingAlgorithmType)
        {
            case SigningAlgorithmType.HS256:
            case SigningAlgorithmType.HS384:
            case SigningAlgorithmType.HS512:
                // Decoding throws FormatException when the string is not valid Base64.
                return new SymmetricSecurityKey(Convert.FromBase64String(key));

            case SigningAlgorithmType.RS256:
            case SigningAlgorithmType.RS384:
            case SigningAlgorithmType.RS512:
                var rsa = RSA.Create();
                // ImportFromPem throws ArgumentException when the text holds no usable PEM key.
                rsa.ImportFromPem(key);
                // The returned wrapper owns the RSA instance, so disposing the key, for example
                // through DisposingCryptoProviderFactory, frees it.
                return new DisposableRsaSecurityKey(rsa);

            case SigningAlgorithmType.ES256:
            case SigningAlgorithmType.ES384:
            case SigningAlgorithmType.ES512:
                var ecdsa = ECDsa.Create();
                // The key and its curve come from the PEM and not from the algorithm type, so an
                // ES256 type with a P-384 key still imports.
                ecdsa.ImportFromPem(key);
                return new DisposableECDsaSecurityKey(ecdsa);

            default:
                throw new NotImplementedException(string.Format(CommonErrors.SIGN_ALG_NOT_IMPLEMENTED, signingAlgorithmType));
        }
    }
}
