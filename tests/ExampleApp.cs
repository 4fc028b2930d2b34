/*
 * Runs the example web application in memory against a PostgreSQL test database and gives tests
 * helpers for its HTTP endpoints and its data. The static constructor drops the database once per
 * process, before any host starts. ConfigureWebHost then applies the connection string and each
 * test's Settings pairs, so Settings must be given with init before the host is first built.
 * Clients from CreateIdentityClient resolve relative paths under /identity/, and WithDbAsync opens
 * a new service scope for each call, so a database context lives only for one action.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Briraria.Platform.Identity.Example;
using Briraria.Platform.Identity.Utils;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Briraria.Platform.Identity.Tests;

/// <summary>
/// The example application on its PostgreSQL database, with settings changed by the test.
/// </summary>
public class ExampleApp : WebApplicationFactory<Program>
{
    /// <summary>
    /// Cookie name that tests pass to GetCookie to find the session in a login response.
    /// </summary>
    public const string SessionCookie = "BrirariaExampleSession";

    private const string ConnectionString = "Host=localhost;Port=5432;Database=briraria_identity_tests;Username=briraria;Password=briraria";

    static ExampleApp()
    {
        // Each run starts on a new database.
        using var db = new ExampleDbContext(new DbContextOptionsBuilder<ExampleDbContext>().UseNpgsql(ConnectionString).Options);
        db.Database.EnsureDeleted();
    }

    /// <summary>
    /// Applied after the connection string, so a pair with the same key overrides it, and a later
    /// pair overrides an earlier one with the same key.
    /// </summary>
    public (string Key, string Value)[] Settings { get; init; } = [];

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // As in production: an unhandled exception reaches the caller instead of an error page.
        builder.UseEnvironment("Production");
        builder.UseSetting("ConnectionStrings:Identity", ConnectionString);
        foreach (var (key, value) in Settings)
        {
            builder.UseSetting(key, value);
        }
    }

    /// <summary>
    /// With handleCookies false the client neither keeps nor sends cookies, so every request goes
    /// out without a session.
    /// </summary>
    public HttpClient CreateIdentityClient(bool handleCookies = true) =>
        CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("http://localhost/identity/"), HandleCookies = handleCookies });

    public async Task<ExampleUser> AddUserAsync(string? password, Action<ExampleUser>? configure = null)
    {
        // The Guid in "N" format (32 hex digits) keeps logins apart in the shared database; a null
        // password leaves PasswordHash null, as the external sign-in tests use it.
        var user = new ExampleUser { Login = "user-" + Guid.NewGuid().ToString("N"), PasswordHash = password == null ? null : PasswordHashHelper.NewDbHash(password) };
        // Runs before the save, so changes such as ExternalId are stored with the user.
        configure?.Invoke(user);
        await WithDbAsync(async db =>
        {
            db.Users.Add(user);
            return await db.SaveChangesAsync();
        });
        return user;
    }

    public async Task<T> WithDbAsync<T>(Func<ExampleDbContext, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        // The context belongs to the scope and is disposed once the action's task ends, so results
        // must be fully read inside the action.
        return await action(scope.ServiceProvider.GetRequiredService<ExampleDbContext>());
    }

    public static async Task<JsonElement> LoginAsync(HttpClient client, string user, string password, Dictionary<string, string>? items = null)
    {
        return await ReadAsync(await PostLoginAsync(client, user, password, items));
    }

    public static Task<HttpResponseMessage> PostLoginAsync(HttpClient client, string user, string password, Dictionary<string, string>? items = null) =>
        client.PostAsJsonAsync("account/login", new { user, password, items });

    /// <summary>
    /// Throws on a non-success status, so a login that fails by its rules but answers with success
    /// still comes back as JSON with its code and message.
    /// </summary>
    public static async Task<JsonElement> ReadAsync(HttpResponseMessage response)
    {
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// The cookie that the response sets last under the name, leaving out deletions.
    /// </summary>
    public static string? GetCookie(HttpResponseMessage response, string name) =>
        response.Headers.TryGetValues("Set-Cookie", out var values)
            ? values.LastOrDefault(p => p.StartsWith(name + "=") && !p.StartsWith(name + "=;"))
            : null;
}
