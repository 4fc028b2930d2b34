/*
 * Checks sign-in through external identities: an OpenId provider whose user id comes from the
 * loginHint query value, and Windows sign-in whose Negotiate header carries the user name. Users
 * are created with a null password and an ExternalId and ExternalProvider pair, and are found by
 * that pair. An unknown id yields a LoginFailed6 result, while a missing id or identity throws to
 * the test. Every test shares one ExampleApp fixture, so ids are made unique with Guids.
 */
using System.Net;
using System.Net.Http.Headers;
using Briraria.Platform.Identity.Authentication;
using Briraria.Platform.Identity.Exceptions;
using Briraria.Platform.Identity.Localization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Briraria.Platform.Identity.Tests;

public class ExternalSignInTests(ExampleApp app) : IClassFixture<ExampleApp>
{
    /// <summary>
    /// Provider name used both in the route and as the users' ExternalProvider; its display name in
    /// error messages is "Example OpenId".
    /// </summary>
    private const string Provider = "ExampleOidc";

    [Fact]
    public async Task OpenIdUserKnownByExternalIdGetsASession()
    {
        var externalId = "oidc-" + Guid.NewGuid();
        // The tuple assignment sets both fields at once, under the same provider name that the
        // route uses.
        var user = await app.AddUserAsync(null, p => (p.ExternalId, p.ExternalProvider) = (externalId, Provider));
        var client = app.CreateIdentityClient();

        var result = await ExampleApp.ReadAsync(await client.GetAsync($"account/openid/{Provider}?loginHint={externalId}"));

        Assert.True(result.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(user.Login, result.GetProperty("userName").GetString());
        // A second call succeeding with the same name shows that the client kept the session
        // cookie from the sign-in.
        Assert.Equal(user.Login, (await ExampleApp.ReadAsync(await client.GetAsync("account/me"))).GetProperty("userName").GetString());
    }

    [Fact]
    public async Task UnknownOpenIdUserFailsWithTheProvidersDisplayName()
    {
        var result = await ExampleApp.ReadAsync(await app.CreateIdentityClient().GetAsync($"account/openid/{Provider}?loginHint=unknown-id"));

        Assert.Equal(CommonErrors.Code.LoginFailed6, result.GetProperty("code").GetString());
        // The message is LOGIN6 filled with the unknown id and the provider's display name, and
        // userName echoes the external id because no local user matched.
        Assert.Equal(string.Format(CommonErrors.LOGIN6, "unknown-id", "Example OpenId"), result.GetProperty("message").GetString());
        Assert.Equal("/identity/login", result.GetProperty("loginConditionPath").GetString());
        Assert.Equal("unknown-id", result.GetProperty("userName").GetString());
    }

    [Fact]
    public async Task OpenIdTicketWithoutTheIdClaimThrows()
    {
        var client = app.CreateIdentityClient();

        // Without loginHint the provider signs in with no claims, so the id claim is missing; with
        // clientClaimId=email the id is sought in an email claim, which the ticket also lacks
        // because it carries only NameIdentifier.
        await Assert.ThrowsAsync<MissingClaimException>(() => client.GetAsync($"account/openid/{Provider}"));
        await Assert.ThrowsAsync<MissingClaimException>(() => client.GetAsync($"account/openid/{Provider}?loginHint=id-1&clientClaimId=email"));
    }

    [Fact]
    public async Task WindowsUserKnownByExternalIdGetsASession()
    {
        // A user principal name with a domain suffix, the form that the OS identity checker
        // accepts off Windows.
        var userName = $"win-{Guid.NewGuid():N}@EXAMPLE.TEST";
        var user = await app.AddUserAsync(null, p => (p.ExternalId, p.ExternalProvider) = (userName, BrirariaAuthenticationDefaults.Kerberos));
        var client = app.CreateIdentityClient();

        var result = await WindowsSignInAsync(client, userName);

        Assert.True(result.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(user.Login, result.GetProperty("userName").GetString());
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("account/me")).StatusCode);
    }

    [Fact]
    public async Task UnknownWindowsUserFailsAndNoWindowsIdentityThrows()
    {
        var client = app.CreateIdentityClient();

        var result = await WindowsSignInAsync(client, "nobody@EXAMPLE.TEST");

        Assert.Equal(CommonErrors.Code.LoginFailed6, result.GetProperty("code").GetString());
        Assert.Equal("nobody@EXAMPLE.TEST", result.GetProperty("userName").GetString());
        // A POST with no Authorization header has no Negotiate identity, and the endpoint throws
        // instead of returning a login result.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.PostAsync("account/windows", null));
    }

    [Fact]
    public async Task OffWindowsOnlyNamesWithADomainSuffixAreValid()
    {
        var checker = app.Services.GetRequiredService<IOSIdentityChecker>();

        Assert.Equal("jdoe@example.test", await checker.GetUserPrincipalNameAsync("jdoe@example.test"));
        Assert.True(await checker.IsUserValidAsync("jdoe@example.test"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => checker.GetUserPrincipalNameAsync(@"EXAMPLE\jdoe"));
        Assert.False(await checker.IsUserValidAsync("jdoe"));
    }

    private static async Task<System.Text.Json.JsonElement> WindowsSignInAsync(HttpClient client, string userName)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "account/windows");
        // The header value "Negotiate {name}" is read by the test authentication handler, which
        // takes everything after "Negotiate " as the Name claim.
        request.Headers.Authorization = new AuthenticationHeaderValue("Negotiate", userName);
        return await ExampleApp.ReadAsync(await client.SendAsync(request));
    }
}
