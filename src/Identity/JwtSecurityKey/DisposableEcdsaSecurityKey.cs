/*
 * Wraps an ECDsa instance as a security key that can be disposed, and disposing it releases the
 * ECDsa it was built from.
 */
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace Briraria.Platform.Identity.JwtSecurityKey;

public class DisposableECDsaSecurityKey : ECDsaSecurityKey, IDisposable
{
    private readonly ECDsa _ecdsa;

    public DisposableECDsaSecurityKey(ECDsa ecdsa) : base(ecdsa)
    {
        _ecdsa = ecdsa;
    }

    public void Dispose()
    {
        _ecdsa.Dispose();
    }
}
