/*
 * Integration tests that drive password sign-in through the shared example app's HTTP client and
 * check the resulting JSON, cookies and stored rows. The tests cover success and failure codes,
 * the failed-attempt counter and lockout, sign-in through a database role, and the
 * expired-password flow under a temporary sign-in. They also cover session validation, expiry and
 * sign-out, and the active-session and anonymous replies. Each test reads the stored user or
 * session back through the fixture's database helper after acting over HTTP, so assertions see
 * what was persisted rather than what a response claimed.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using Briraria.Platform.Identity.Authentication;
using Briraria.Platform.Identity.Example;
using Briraria.Platform.Identity.Localization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Briraria.Platform.Identity.Tests;

/// <summary>
/// One ExampleApp instance is shared by every test in the class, so tests that sign in add their
/// own user and filter sessions by that user's id instead of assuming an empty database.
/// </summary>
public class PasswordSignInTests(ExampleApp app) : IClassFixture<ExampleApp>
{
    /// <summary>
    /// Valid password given to users created here, reused for the right-password case in each
    /// sign-in test.
    /// </summary>
    private const string Password = "Secret-12";

    /// <summary>
    /// Name of the second cookie that login sets beside the session cookie, checked on login and on
    /// logout.
    /// </summary>
    private const string PublicSessionCookie = "BrirariaSessionPublic";

    [Fact]
    public async Task RightPasswordGivesSessionCookieNamedAndScopedBySettings()
    {
        var user = await app.AddUserAsync(Password);
        var client = app.CreateIdentityClient();

        var response = await ExampleApp.PostLoginAsync(client, user.Login, Password);
        var result = await ExampleApp.ReadAsync(response);

        Assert.True(result.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(user.Id.ToString(), result.GetProperty("userId").GetString());
        // GetCookie returns the raw Set-Cookie value, so the path attribute and the leading
        // name=value pair can be matched as text.
        var cookie = ExampleApp.GetCookie(response, ExampleApp.SessionCookie);
        Assert.NotNull(cookie);
        Assert.Contains("path=/identity", cookie);
        // Exactly one session row must exist for the new user, which also shows a single login
        // creates one session.
        var session = await app.WithDbAsync(db => db.Sessions.SingleAsync(p => p.UserId == user.Id));
        // The cookie holds only the session's key.
        Assert.StartsWith($"{ExampleApp.SessionCookie}={session.Sid};", cookie);
    }

    [Fact]
    public async Task UnknownUserWrongPasswordAndNoPasswordFailWithTheirCodes()
    {
        var user = await app.AddUserAsync(Password);
        // A user created with a null password, so the right password cannot match and the reply is
        // NoAccess rather than a wrong-password code.
        var noPassword = await app.AddUserAsync(null);
        var client = app.CreateIdentityClient();

        // A random suffix keeps this login from matching any user left by other tests on the
        // shared app.
        var unknown = await ExampleApp.LoginAsync(client, "nobody-" + Guid.NewGuid(), Password);
        var wrong = await ExampleApp.LoginAsync(client, user.Login, "Wrong-12");
        var none = await ExampleApp.LoginAsync(client, noPassword.Login, Password);

        // An unknown user and a wrong password share one code and message, so the reply does not
        // reveal whether the login exists.
        Assert.Equal(CommonErrors.Code.WrongUserNamePassword, unknown.GetProperty("code").GetString());
        Assert.Equal(CommonErrors.WRONG_USER_NAME_PASSWORD, unknown.GetProperty("message").GetString());
        Assert.Equal(CommonErrors.Code.WrongUserNamePassword, wrong.GetProperty("code").GetString());
        Assert.False(wrong.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(CommonErrors.Code.NoAccess, none.GetProperty("code").GetString());
    }

    [Fact]
    public async Task FailedAttemptsCountUpResetAndBlock()
    {
        var user = await app.AddUserAsync(Password);
        var client = app.CreateIdentityClient();

        await ExampleApp.LoginAsync(client, user.Login, "Wrong-12");
        await ExampleApp.LoginAsync(client, user.Login, "Wrong-12");
        // Two wrong passwords leave the stored counter at 2, and the successful login that follows
        // resets it to 0.
        Assert.Equal(2, (await ReloadAsync(user)).FailedAttempts);
        await ExampleApp.LoginAsync(client, user.Login, Password);
        Assert.Equal(0, (await ReloadAsync(user)).FailedAttempts);

        // Starting from 0, five wrong passwords raise the counter to 5, which equals the default
        // MaxFailedAccessAttempts of 5 asserted in SettingsTests, so the account becomes blocked.
        for (var i = 0; i < 5; i++)
        {
            await ExampleApp.LoginAsync(client, user.Login, "Wrong-12");
        }
        // The right password is refused once blocked, with a code compared against the name of
        // USER_LOCKED_OUT.
        var blocked = await ExampleApp.LoginAsync(client, user.Login, Password);

        Assert.True((await ReloadAsync(user)).IsBlocked);
        Assert.Equal(nameof(CommonErrors.USER_LOCKED_OUT), blocked.GetProperty("code").GetString());
    }

    [Fact]
    public async Task DatabaseLoginUserSignsInWithTheRolePassword()
    {
        // Dropping the role first lets the test run again against the same PostgreSQL database,
        // and the user has no stored password, so only the role's password can succeed.
        await app.WithDbAsync(db => db.Database.ExecuteSqlRawAsync(
            "DROP ROLE IF EXISTS briraria_example_dblogin; CREATE ROLE briraria_example_dblogin LOGIN PASSWORD 'Db-login-12'"));
        var user = await app.AddUserAsync(null, p => p.DbLogin = "briraria_example_dblogin");
        var client = app.CreateIdentityClient();

        var wrong = await ExampleApp.LoginAsync(client, user.Login, "Wrong-12");
        var right = await ExampleApp.LoginAsync(client, user.Login, "Db-login-12");

        Assert.Equal(CommonErrors.Code.WrongUserNamePassword, wrong.GetProperty("code").GetString());
        Assert.True(right.GetProperty("isSuccess").GetBoolean());
    }

    [Fact]
    public async Task ExpiredPasswordIsChangedUnderTheTemporarySignIn()
    {
        // Setting PasswordDate a day in the past makes the stored password already expired at
        // login.
        var user = await app.AddUserAsync(Password, p => p.PasswordDate = DateTime.UtcNow.AddDays(-1));
        var client = app.CreateIdentityClient();

        var response = await ExampleApp.PostLoginAsync(client, user.Login, Password);
        var expired = await ExampleApp.ReadAsync(response);

        Assert.Equal(CommonErrors.Code.PasswordExpired, expired.GetProperty("code").GetString());
        Assert.Equal("/identity/change-password-required", expired.GetProperty("loginConditionPath").GetString());
        // An expired password yields only the cookie with the Temp suffix, never the regular
        // session cookie.
        Assert.NotNull(ExampleApp.GetCookie(response, ExampleApp.SessionCookie + "Temp"));
        Assert.Null(ExampleApp.GetCookie(response, ExampleApp.SessionCookie));
        // A temporary sign-in is no regular user.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("account/me")).StatusCode);

        // The wrong old password and the too-short new password are both tried first, while the
        // temporary sign-in is still in place, before the successful change.
        var wrongOld = await ChangePasswordAsync(client, "Wrong-12", "Better-34!");
        var weak = await ChangePasswordAsync(client, Password, "weak");
        var changed = await ChangePasswordAsync(client, Password, "Better-34!");

        Assert.Equal(CommonErrors.Code.WrongOldPassword, wrongOld.GetProperty("code").GetString());
        // Compares the localized length-rule description, the same text the policy checker yields
        // in SettingsTests.
        Assert.Contains("Длина пароля должна быть не меньше 8 символов", weak.GetProperty("message").GetString());
        Assert.True(changed.GetProperty("isSuccess").GetBoolean());
        // After the change, account/me succeeds on the same client, so the temporary sign-in has
        // become a regular one.
        Assert.Equal(user.Login, (await ExampleApp.ReadAsync(await client.GetAsync("account/me"))).GetProperty("userName").GetString());
        var stored = await ReloadAsync(user);
        // The new PasswordDate lies more than 89 days ahead, so a changed password is not
        // immediately expired again.
        Assert.True(stored.PasswordDate > DateTime.UtcNow.AddDays(89));
        // A fresh client with no cookies proves the new password works on its own.
        Assert.True((await ExampleApp.LoginAsync(app.CreateIdentityClient(), user.Login, "Better-34!")).GetProperty("isSuccess").GetBoolean());
    }

    [Fact]
    public async Task SessionCookieAuthenticatesWhileTheSessionIsValid()
    {
        var user = await app.AddUserAsync(Password);
        var client = app.CreateIdentityClient();
        await ExampleApp.LoginAsync(client, user.Login, Password);
        // Moving LastRequestTime an hour back lets the assertion below detect that an
        // authenticated request refreshes it.
        var hourAgo = DateTime.UtcNow.AddHours(-1);
        await app.WithDbAsync(db => db.Sessions.Where(p => p.UserId == user.Id)
            .ExecuteUpdateAsync(p => p.SetProperty(s => s.LastRequestTime, hourAgo)));

        var me = await ExampleApp.ReadAsync(await client.GetAsync("account/me"));

        Assert.Equal(user.Id.ToString(), me.GetProperty("userId").GetString());
        Assert.Equal(user.Login, me.GetProperty("userName").GetString());
        var session = await app.WithDbAsync(db => db.Sessions.SingleAsync(p => p.UserId == user.Id));
        // The request moved LastRequestTime from an hour ago to within the last minute.
        Assert.True(session.LastRequestTime > DateTime.UtcNow.AddMinutes(-1));
    }

    [Fact]
    public async Task ExpiredSessionIsRejected()
    {
        var user = await app.AddUserAsync(Password);
        var client = app.CreateIdentityClient();
        await ExampleApp.LoginAsync(client, user.Login, Password);
        // The interpolated user id becomes a query parameter, and the expiry is set a minute
        // before the database clock so the session is already past its end.
        await app.WithDbAsync(db => db.Database.ExecuteSqlAsync(
            $"UPDATE \"Sessions\" SET \"ExpirationTime\" = CURRENT_TIMESTAMP - INTERVAL '1 minute' WHERE \"UserId\" = {user.Id}"));

        var response = await client.GetAsync("account/me");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // A rejected expired session is also removed from the table, not just refused.
        Assert.False(await app.WithDbAsync(db => db.Sessions.AnyAsync(p => p.UserId == user.Id)));
    }

    [Fact]
    public async Task MissingSessionSignsOutOfTheValidatedCookieScheme()
    {
        using var scope = app.Services.CreateScope();
        var services = scope.ServiceProvider;
        // Builds a bare HttpContext from a DI scope so the events handler can be called directly
        // without a request pipeline.
        var context = new DefaultHttpContext { RequestServices = services };
        var scheme = (await services.GetRequiredService<IAuthenticationSchemeProvider>().GetSchemeAsync(BrirariaAuthenticationDefaults.AuthenticationScheme))!;
        var options = services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>().Get(scheme.Name);
        // The identity was made by the OpenId provider's scheme.
        var identity = new ClaimsIdentity([new Claim(BrirariaClaimTypes.BrirariaSessionId, Guid.NewGuid().ToString())], "ExampleOidc.Provider");
        var validation = new CookieValidatePrincipalContext(context, scheme, options, new AuthenticationTicket(new ClaimsPrincipal(identity), scheme.Name));

        await services.GetRequiredService<SessionCookieAuthenticationEvents<ExampleSession, Guid, long>>().ValidatePrincipal(validation);

        // Rejection clears the principal, and the Set-Cookie header empties the cookie of the
        // scheme being validated.
        Assert.Null(validation.Principal);
        Assert.StartsWith(ExampleApp.SessionCookie + "=;", context.Response.Headers.SetCookie.ToString());
    }

    [Fact]
    public async Task SignOutRemovesTheSessionAndItsCookie()
    {
        var user = await app.AddUserAsync(Password);
        var client = app.CreateIdentityClient();
        var login = await ExampleApp.PostLoginAsync(client, user.Login, Password);
        // Keeps only the name=value part so it can be replayed after logout as a plain Cookie
        // header.
        var cookie = ExampleApp.GetCookie(login, ExampleApp.SessionCookie)!.Split(';')[0];
        Assert.NotNull(ExampleApp.GetCookie(login, PublicSessionCookie));

        var logout = await client.PostAsync("account/logout", null);

        logout.EnsureSuccessStatusCode();
        // The public cookie is deleted, so an empty value tells that nobody is signed in.
        Assert.Contains(logout.Headers.GetValues("Set-Cookie"), p => p.StartsWith(PublicSessionCookie + "=;"));
        Assert.Null(ExampleApp.GetCookie(logout, PublicSessionCookie));
        Assert.False(await app.WithDbAsync(db => db.Sessions.AnyAsync(p => p.UserId == user.Id)));
        // Cookie handling is off so only the manually added old cookie is sent.
        var oldCookieClient = app.CreateIdentityClient(handleCookies: false);
        oldCookieClient.DefaultRequestHeaders.Add("Cookie", cookie);
        // Replaying the old cookie fails because its session row was deleted at logout.
        Assert.Equal(HttpStatusCode.Unauthorized, (await oldCookieClient.GetAsync("account/me")).StatusCode);
    }

    [Fact]
    public async Task ActiveSessionIsReportedWithTheReturnUrl()
    {
        var user = await app.AddUserAsync(Password);
        var client = app.CreateIdentityClient();
        await ExampleApp.LoginAsync(client, user.Login, Password);

        var active = await ExampleApp.ReadAsync(await client.GetAsync("account/active-session?returnUrl=home"));
        var anonymous = await ExampleApp.ReadAsync(await app.CreateIdentityClient().GetAsync("account/active-session?returnUrl=home"));

        Assert.True(active.GetProperty("active").GetBoolean());
        // The bare returnUrl home comes back as the rooted path /home.
        Assert.Equal("/home", active.GetProperty("returnUrl").GetString());
        Assert.False(anonymous.GetProperty("active").GetBoolean());
    }

    [Fact]
    public async Task AnonymousUserGetsUnauthorizedWithDetails()
    {
        var response = await app.CreateIdentityClient().GetAsync("account/me");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // The 401 body is a flat JSON object whose code names why the request was refused.
        Assert.Equal("NoSessionCookie", (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["code"]);
    }

    /// <summary>
    /// Sends the change-password operation code with old and new passwords on the caller's client,
    /// so its current cookies decide which sign-in is changed.
    /// </summary>
    private static async Task<System.Text.Json.JsonElement> ChangePasswordAsync(HttpClient client, string oldPassword, string password)
    {
        var response = await client.PostAsJsonAsync("account/change-password",
            new { code = IdentityOperationCode.CHANGE_PASSWORD, oldPassword, password });
        return await ExampleApp.ReadAsync(response);
    }

    /// <summary>
    /// Reads the user row fresh from the database so counters, flags and dates reflect what the
    /// server saved.
    /// </summary>
    private Task<ExampleUser> ReloadAsync(ExampleUser user) => app.WithDbAsync(db => db.Users.SingleAsync(p => p.Id == user.Id));
}
