/*
 * Wraps an RSA instance as a security key that can be disposed, and disposing it releases the RSA
 * it was built from.
 */
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace Briraria.Platform.Identity.JwtSecurityKey;

public class DisposableRsaSecurityKey : RsaSecurityKey, IDisposable
{
    private readonly RSA _rsa;

    public DisposableRsaSecurityKey(RSA rsa): base(rsa)
    {
        _rsa = rsa;
    }

    public void Dispose()
    {
        _rsa.Dispose();
    }
    
}
