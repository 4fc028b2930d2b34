/*
 * Covers the JWT side of the identity library. It tests signing-key rotation, where keys are kept
 * in app settings and their text in a secret store, and JWT sign-in results. It also tests how the
 * cookie and bearer settings choose the default and current scheme, and which credentials go on
 * outgoing calls. Tokens are checked with the local Validate, which requires the library's issuer
 * and audience. Tests that save keys or change settings build their own ExampleApp, so the shared
 * fixture keeps its keys and its default settings.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using Briraria.Platform.AppSettings;
using Briraria.Platform.AppSettings.Abstractions;
using Briraria.Platform.Identity.Authentication;
using Briraria.Platform.Identity.Constants;
using Briraria.Platform.Identity.Enums;
using Briraria.Platform.Identity.Example;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Identity.JwtSecurityKey;
using Briraria.Platform.Identity.Localization;
using Briraria.Platform.Identity.Model;
using Briraria.Platform.Settings.Identity;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Briraria.Platform.Identity.Tests;

public class JwtTests(ExampleApp app) : IClassFixture<ExampleApp>
{
    private const string Password = "Secret-12";
    /// <summary>
    /// The AUTH_TYPE item set to the JWT type asks the login endpoint for a token in the result
    /// instead of a cookie.
    /// </summary>
    private static readonly Dictionary<string, string> JwtItems = new() { [LoginModelExtensions.AUTH_TYPE] = BrirariaAuthenticationDefaults.AuthTypeJwt };

    [Fact]
    public async Task NewKeyJoinsTheActiveKeysAndSignsTokens()
    {
        using var keysApp = new ExampleApp();
        var jwtHelperService = keysApp.Services.GetRequiredService<IJwtHelperService>();
        var settings = keysApp.Services.GetRequiredService<IAppSettingsService>();
        var secrets = keysApp.Services.GetRequiredService<ISecretStore>();
        // A new database starts with exactly one active key.
        var startKey = Assert.Single(await jwtHelperService.GetActiveSigningKeysAsync());
        var expired = await NewKeyAsync(secrets, SigningAlgorithmType.HS256, DateTime.UtcNow.AddMinutes(-1));
        var otherAlgorithm = await NewKeyAsync(secrets, SigningAlgorithmType.ES256, DateTime.UtcNow.AddDays(1));
        // Saved in this order: one key that expired a minute ago, one ES256 key valid for a day,
        // and the start key.
        await settings.SaveAsync(new JwtSigningKeysCfg { SigningKeys = [expired, otherAlgorithm, startKey] });

        // Only the start key stays active, so the expired key and the ES256 key are left out, but
        // all three remain signing keys so that tokens they signed still validate.
        Assert.Equal([startKey], await jwtHelperService.GetActiveSigningKeysAsync());
        Assert.Equal(3, (await jwtHelperService.GetSigningKeysAsync()).Count());
        // Returns a new configuration without saving it; the new key takes effect only after
        // SaveAsync below.
        var generated = await jwtHelperService.GenerateSecurityKeyAsync();

        // The result keeps only the active key, first, and appends one new key; the two inactive
        // keys are dropped.
        Assert.Equal(2, generated.SigningKeys.Count);
        Assert.Same(startKey, generated.SigningKeys[0]);
        var newKey = generated.SigningKeys[1];
        Assert.Equal(SigningAlgorithmType.HS256, newKey.SigningAlgorithmType);
        // The new key expires about two hours from now; the range allows one minute either way for
        // the time the test takes.
        Assert.InRange(newKey.ExpirationDate, DateTime.UtcNow.AddMinutes(119), DateTime.UtcNow.AddMinutes(121));
        await settings.SaveAsync(generated);
        var token = await jwtHelperService.GenerateTokenAsync(new ClaimsIdentity([new Claim(ClaimTypes.Name, "user")], "test"));

        Validate(token, await jwtHelperService.GetSigningKeysAsync());
        Validate(token, [await ParseAsync(secrets, newKey)]);
        // The token validates against all keys and against the new key alone but not against the
        // start key, so the newest key is the one that signs.
        Assert.ThrowsAny<SecurityTokenException>(() => Validate(token, [ParseAsync(secrets, startKey).Result]));
    }

    [Fact]
    public async Task JwtSignInReturnsTokenWithTheSessionAndNoCookie()
    {
        var user = await app.AddUserAsync(Password);
        var response = await ExampleApp.PostLoginAsync(app.CreateIdentityClient(), user.Login, Password, JwtItems);
        var result = await ExampleApp.ReadAsync(response);

        Assert.True(result.GetProperty("isSuccess").GetBoolean());
        // A JWT sign-in sets no cookie at all.
        Assert.False(response.Headers.Contains("Set-Cookie"));
        var principal = Validate(result.GetProperty("jwt").GetString()!, await GetSigningKeysAsync());
        Assert.Equal(user.Login, principal.Identity!.Name);
        Assert.Equal(user.Id.ToString(), principal.FindFirstValue(ClaimTypes.NameIdentifier));
        // The session id claim ties the token to a stored session row of the same user.
        var sessionId = Guid.Parse(principal.FindFirstValue(BrirariaClaimTypes.BrirariaSessionId)!);
        Assert.Equal(user.Id, (await app.WithDbAsync(db => db.Sessions.SingleAsync(p => p.Id == sessionId))).UserId);
    }

    [Fact]
    public async Task JwtSignInWithExpiredPasswordReturnsTheTemporaryToken()
    {
        // A password date in the past makes the example app treat the password as expired.
        var user = await app.AddUserAsync(Password, p => p.PasswordDate = DateTime.UtcNow.AddDays(-1));

        var result = await ExampleApp.LoginAsync(app.CreateIdentityClient(), user.Login, Password, JwtItems);

        Assert.Equal(CommonErrors.Code.PasswordExpired, result.GetProperty("code").GetString());
        var principal = Validate(result.GetProperty("jwt").GetString()!, await GetSigningKeysAsync());
        Assert.Equal("true", principal.FindFirstValue(BrirariaClaimTypes.BrirariaTempSignIn));
        // The temporary token carries the temp sign-in claim with "true" and no session id, since
        // no session is made for it.
        Assert.Null(principal.FindFirstValue(BrirariaClaimTypes.BrirariaSessionId));
    }

    [Fact]
    public void AuthTypeChoosesTheDefaultScheme()
    {
        using var scope = app.Services.CreateScope();
        var identityManager = scope.ServiceProvider.GetRequiredService<IBrirariaIdentityManager>();

        // Items with the JWT type choose the JWT scheme; a model with no items falls back to the
        // cookie scheme.
        Assert.Equal(BrirariaAuthenticationDefaults.JwtAuthenticationScheme, new LoginInputModel { Items = JwtItems }.GetDefaultScheme(identityManager));
        Assert.Equal(BrirariaAuthenticationDefaults.AuthenticationScheme, new LoginInputModel().GetDefaultScheme(identityManager));
    }

    /// <summary>
    /// Cookie only gives the cookie scheme, bearer only gives the JWT scheme, and both give the
    /// smart scheme.
    /// </summary>
    [Theory]
    [InlineData("true", "false", BrirariaAuthenticationDefaults.AuthenticationScheme)]
    [InlineData("false", "true", BrirariaAuthenticationDefaults.JwtAuthenticationScheme)]
    [InlineData("true", "true", BrirariaAuthenticationDefaults.SmartScheme)]
    public void CurrentSchemeFollowsTheEnabledAuthentications(string cookie, string bearer, string scheme)
    {
        using var schemeApp = Configure(cookie, bearer);
        using var scope = schemeApp.Services.CreateScope();
        // The cast is needed because GetCurrentScheme is read from the example manager.
        var identityManager = (ExampleIdentityManager)scope.ServiceProvider.GetRequiredService<IBrirariaIdentityManager>();

        Assert.Equal(scheme, identityManager.GetCurrentScheme());
    }

    [Fact]
    public async Task BearerIsPassedOnOrMadeOncePerSession()
    {
        using var bearerApp = Configure("true", "true");
        var user = await bearerApp.AddUserAsync(Password);
        var client = bearerApp.CreateIdentityClient();
        // Signs in without JwtItems, so the client holds a cookie session while both kinds of
        // authentication are on.
        await ExampleApp.LoginAsync(client, user.Login, Password);

        var first = await GetOutgoingHeadersAsync(client, false);
        var second = await GetOutgoingHeadersAsync(client, true);
        using var incoming = new HttpRequestMessage(HttpMethod.Get, "account/outgoing-headers");
        // An incoming Bearer header is passed on unchanged instead of a token being made.
        incoming.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "incoming-token");
        var passedOn = await ExampleApp.ReadAsync(await client.SendAsync(incoming));

        // Both ways of asking return the same Authorization value, so the bearer token is made
        // once per session and then reused.
        Assert.Equal(first["Authorization"], second["Authorization"]);
        var jwtHelperService = bearerApp.Services.GetRequiredService<IJwtHelperService>();
        // Skips the seven characters of "Bearer " to leave the bare token.
        var principal = Validate(first["Authorization"]["Bearer ".Length..], await jwtHelperService.GetSigningKeysAsync());
        Assert.NotNull(principal.FindFirstValue(BrirariaClaimTypes.BrirariaSessionId));
        Assert.Equal("Bearer incoming-token", passedOn.GetProperty("Authorization").GetString());
    }

    [Fact]
    public async Task SessionCookieIsPassedOnWithCookiesOnly()
    {
        var user = await app.AddUserAsync(Password);
        var client = app.CreateIdentityClient();
        var login = await ExampleApp.PostLoginAsync(client, user.Login, Password);
        // Split(';')[0] keeps only name=value and drops the attributes, the form used in a Cookie
        // request header.
        var cookie = ExampleApp.GetCookie(login, ExampleApp.SessionCookie)!.Split(';')[0];

        Assert.Equal(cookie, (await GetOutgoingHeadersAsync(client, false))["Cookie"]);
        Assert.Equal(cookie, (await GetOutgoingHeadersAsync(client, true))["Cookie"]);
        // With the default settings only the session cookie goes out, with no Authorization
        // header.
        Assert.False((await GetOutgoingHeadersAsync(client, false)).ContainsKey("Authorization"));
    }

    [Fact]
    public async Task OutgoingCredentialsNeedAnEnabledAuthentication()
    {
        // Both settings are explicitly false, unlike missing keys, which leave cookie
        // authentication on.
        using var noneApp = Configure("false", "false");
        using var scope = noneApp.Services.CreateScope();
        var httpIdentityHelper = scope.ServiceProvider.GetRequiredService<IHttpIdentityHelper>();
        using var message = new HttpRequestMessage();

        // Neither the HttpContext nor the principal overload has an enabled authentication to
        // apply, so both throw.
        await Assert.ThrowsAsync<InvalidOperationException>(() => httpIdentityHelper.ApplySessionHeadersAsync(new DefaultHttpContext(), message));
        await Assert.ThrowsAsync<InvalidOperationException>(() => httpIdentityHelper.ApplySessionHeadersAsync(new ClaimsPrincipal(), message));
    }

    private static ExampleApp Configure(string cookie, string bearer) => new()
    {
        Settings = [("Briraria:CookieAuthentication:Enabled", cookie), ("Briraria:BearerAuthentication:Enabled", bearer)]
    };

    private static async Task<Dictionary<string, string>> GetOutgoingHeadersAsync(HttpClient client, bool byPrincipal)
    {
        // Answers with a map from each outgoing header name to its value.
        var response = await client.GetAsync($"account/outgoing-headers?byPrincipal={byPrincipal}");
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())!;
    }

    private Task<IEnumerable<SecurityKey>> GetSigningKeysAsync() => app.Services.GetRequiredService<IJwtHelperService>().GetSigningKeysAsync();

    private static ClaimsPrincipal Validate(string token, IEnumerable<SecurityKey> keys)
    {
        // MapInboundClaims turns short JWT claim names into ClaimTypes URIs, so Identity.Name and
        // FindFirstValue(ClaimTypes.NameIdentifier) work; any failure throws a
        // SecurityTokenException subtype, which the key tests rely on.
        return new JwtSecurityTokenHandler { MapInboundClaims = true }.ValidateToken(token, new TokenValidationParameters
        {
            ValidIssuer = BrirariaJwtConstants.Issuer,
            ValidAudience = BrirariaJwtConstants.Audience,
            IssuerSigningKeys = keys
        }, out _);
    }

    private static async Task<BrirariaJwtSigningKey> NewKeyAsync(ISecretStore secrets, SigningAlgorithmType algorithm, DateTime expirationDate)
    {
        // The key text goes into the secret store, and only the reference it returns is saved in
        // settings.
        var secret = new Secret { Key = await secrets.SetValueAsync(JwtSecurityKeyHelper.Generate(algorithm).Key) };
        return new BrirariaJwtSigningKey { Key = secret, SigningAlgorithmType = algorithm, ExpirationDate = expirationDate };
    }

    /// <summary>
    /// Reads the key text back through its reference and builds the key for the saved algorithm.
    /// </summary>
    private static async Task<SecurityKey> ParseAsync(ISecretStore secrets, BrirariaJwtSigningKey key) =>
        JwtSecurityKeyHelper.ParseToSecurityKey(await secrets.GetValueAsync(key.Key), key.SigningAlgorithmType);
}
