/*
 * When a signature provider is released, this factory first disposes the provider's key if that
 * key is disposable, such as the RSA and ECDsa wrapper keys, and then does the normal release.
 */
using Microsoft.IdentityModel.Tokens;

namespace Briraria.Platform.Identity.JwtSecurityKey;

public class DisposingCryptoProviderFactory : CryptoProviderFactory
{
    public override void ReleaseSignatureProvider(SignatureProvider signatureProvider)
    {
        if (signatureProvider?.Key is IDisposable disposable)
        {
            disposable.Dispose();
        }

        base.ReleaseSignatureProvider(signatureProvider);
    }
}
