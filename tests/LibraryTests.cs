/*
 * Unit tests of library helpers that need no web host: password hashes in text and byte form,
 * ReverseHex, generating and parsing JWT signing keys, LoginInputModel items and the cookie and
 * bearer flags read from configuration.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Briraria.Platform.Identity.Enums;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Identity.JwtSecurityKey;
using Briraria.Platform.Identity.Model;
using Briraria.Platform.Identity.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Briraria.Platform.Identity.Tests;

public class PasswordHashTests
{
    [Fact]
    public void TextHashConfirmsOnlyItsPassword()
    {
        var hash = PasswordHashHelper.NewDbHash("Secret-1");

        Assert.True(PasswordHashHelper.ConfirmPassword(hash, "Secret-1"));
        Assert.False(PasswordHashHelper.ConfirmPassword(hash, "Secret-2"));
        // Two hashes of one password differ, so each hash carries its own random salt.
        Assert.NotEqual(hash, PasswordHashHelper.NewDbHash("Secret-1"));
    }

    [Fact]
    public void ByteHashConfirmsOnlyItsPassword()
    {
        var hash = PasswordHashHelper.NewDbHashAsBytes("Secret-1");

        Assert.True(PasswordHashHelper.ConfirmPassword(hash, "Secret-1"));
        Assert.False(PasswordHashHelper.ConfirmPassword(hash, "Secret-2"));
    }

    [Fact]
    public void NewHashesUseSha256WhileStoredSha1HashesStillConfirm()
    {
        // A stored hash in the SHA-1 format, which must still confirm its password.
        const string sha1Hash = ".BLrUk6VheeuEZJIE3MjxBlCXJ6UPOej6cSQySoQG2o9C3m0Rz96Xfw";
        var hash = PasswordHashHelper.NewDbHashAsBytes("Secret-1");

        // Shows the byte layout: one leading byte, a 20-byte salt at [1..21] and then the 20-byte
        // PBKDF2-SHA256 result of 600000 iterations.
        Assert.Equal(Rfc2898DeriveBytes.Pbkdf2("Secret-1", hash[1..21], 600000, HashAlgorithmName.SHA256, 20), hash[21..]);
        Assert.True(PasswordHashHelper.ConfirmPassword(sha1Hash, "Secret-1"));
        Assert.False(PasswordHashHelper.ConfirmPassword(sha1Hash, "Secret-2"));
    }

    [Fact]
    public void MalformedHashesAreRefused()
    {
        var hash = PasswordHashHelper.NewDbHash("Secret-1");

        // A changed first character, a truncated text hash and a truncated byte hash each throw
        // instead of returning false.
        Assert.Throws<PasswordHashHelper.PasswordHashHelperException>(() => PasswordHashHelper.ConfirmPassword("#" + hash[1..], "Secret-1"));
        Assert.Throws<PasswordHashHelper.PasswordHashHelperException>(() => PasswordHashHelper.ConfirmPassword(hash[..^1], "Secret-1"));
        Assert.Throws<PasswordHashHelper.PasswordHashHelperException>(() => PasswordHashHelper.ConfirmPassword(PasswordHashHelper.NewDbHashAsBytes("Secret-1")[..^1], "Secret-1"));
    }

    [Fact]
    public void ReverseHexWritesBytesFromTheLast()
    {
        // Bytes are written from the last: {01, FF, 0A} gives "0AFF01"; parsing takes either
        // letter case, and an odd length or a non-hex digit throws.
        Assert.Equal("0AFF01", ReverseHex.FromByteArray([0x01, 0xFF, 0x0A]));
        Assert.Equal(new byte[] { 0x01, 0xFF, 0x0A }, ReverseHex.ToByteArray("0aFf01"));
        Assert.Throws<InvalidOperationException>(() => ReverseHex.ToByteArray("ABC"));
        Assert.Throws<InvalidOperationException>(() => ReverseHex.ToByteArray("0G"));
    }
}

public class SigningKeyTests
{
    [Theory]
    [InlineData(SigningAlgorithmType.HS384)]
    [InlineData(SigningAlgorithmType.RS256)]
    [InlineData(SigningAlgorithmType.ES512)]
    public void TokenSignedWithGeneratedKeyVerifiesWithParsedKey(SigningAlgorithmType algorithm)
    {
        // Generate returns the key and its text; the text parsed back must verify a token signed
        // with the key.
        var (securityKey, text) = JwtSecurityKeyHelper.Generate(algorithm);
        var handler = new JwtSecurityTokenHandler();
        var token = handler.WriteToken(handler.CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([new Claim(ClaimTypes.Name, "user")]),
            SigningCredentials = new SigningCredentials(securityKey, JwtSecurityKeyHelper.GetAlgSignature(algorithm))
        }));

        var parameters = new TokenValidationParameters
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            IssuerSigningKey = JwtSecurityKeyHelper.ParseToSecurityKey(text, algorithm)
        };
        handler.ValidateToken(token, parameters, out _);

        // A key from another Generate call of the same algorithm must fail to verify.
        parameters.IssuerSigningKey = JwtSecurityKeyHelper.ParseToSecurityKey(JwtSecurityKeyHelper.Generate(algorithm).Key, algorithm);
        Assert.ThrowsAny<SecurityTokenException>(() => handler.ValidateToken(token, parameters, out _));
    }

    [Fact]
    public void UnknownAlgorithmIsRefused()
    {
        // An enum value that no algorithm matches.
        var unknown = (SigningAlgorithmType)100;

        Assert.Throws<NotImplementedException>(() => JwtSecurityKeyHelper.Generate(unknown));
        Assert.Throws<NotImplementedException>(() => JwtSecurityKeyHelper.GetAlgSignature(unknown));
        Assert.Throws<NotImplementedException>(() => JwtSecurityKeyHelper.ParseToSecurityKey("AAAA", unknown));
    }
}

public class LoginModelTests
{
    [Fact]
    public void ItemsRoundTripThroughJson()
    {
        var model = new LoginInputModel { Items = new() { [LoginModelExtensions.EXTERNAL_PROVIDER] = "Oidc", [LoginModelExtensions.APP_NAME] = "app1" } };
        var copy = new LoginExternalModel();

        // Items survive a JSON round trip into another model type, and a key that was never set
        // reads as null.
        copy.SetModelItemsFromJson(model.ModelItemsToJson());

        Assert.Equal("Oidc", copy.ExternalProvider());
        Assert.Equal("app1", copy.GetAppName());
        Assert.Null(copy.ClientClaimId());
        // Blank JSON gives an empty Items, and a model without Items writes an empty string rather
        // than an empty object.
        copy.SetModelItemsFromJson(" ");
        Assert.Empty(copy.Items!);
        Assert.Equal("", new LoginInputModel().ModelItemsToJson());
    }

    [Theory]
    [InlineData("home", "/home")]
    [InlineData("/app#/page?a=1", "/app#%2Fpage%3Fa%3D1")]
    [InlineData("https://host/app", "https://host/app")]
    public void ReturnUrlIsFixed(string returnUrl, string expected)
    {
        var model = new LoginInputModel { Items = new() { [LoginModelExtensions.RETURN_URL] = returnUrl } };

        Assert.Equal(expected, model.ReturnUrl());
    }

    [Theory]
    [InlineData(null, null, true, false)]
    [InlineData("false", "true", false, true)]
    [InlineData("true", "true", true, true)]
    public void CookieIsOnWhenNothingIsOn(string? cookie, string? bearer, bool cookieEnabled, bool bearerEnabled)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Briraria:CookieAuthentication:Enabled"] = cookie,
            ["Briraria:BearerAuthentication:Enabled"] = bearer
        }).Build();

        Assert.Equal(cookieEnabled, configuration.CookieEnabled());
        Assert.Equal(bearerEnabled, configuration.BearerEnabled());
    }
}
