/*
 * Builds the example host. It registers the PostgreSQL context, platform services, the identity,
 * user and session managers and the authentication schemes, then prepares the database, cookie
 * names and a signing key before serving. The main cookie scheme keeps tickets in TicketStore and
 * takes its events from SessionCookieAuthenticationEvents. A temporary cookie scheme and a
 * Negotiate handler sit beside it, and each configured OpenID provider gets a cookie scheme plus a
 * provider handler. After UseAuthentication, an inline middleware adds the temporary and Windows
 * identities to the request's user.
 */
using System.Data.Common;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppSettings;
using Briraria.Platform.AppSettings.Abstractions;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Host.Module.Options;
using Briraria.Platform.Identity;
using Briraria.Platform.Identity.Authentication;
using Briraria.Platform.Identity.Example;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Identity.Utils;
using Briraria.Platform.Settings.Identity;
using Briraria.Platform.StandIns;
using Briraria.Platform.Storage.Middleware;
using LazyCache;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.EntityFrameworkCore;
using Npgsql;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var configuration = builder.Configuration;

// DbConnectionChecker finds the provider by the context's provider name.
DbProviderFactories.RegisterFactory("Npgsql.EntityFrameworkCore.PostgreSQL", NpgsqlFactory.Instance);
// Uses the "Identity" connection string.
services.AddDbContext<ExampleDbContext>(o => o.UseNpgsql(configuration.GetConnectionString("Identity")));
// Services that ask for a plain DbContext, such as DbDateTimeService, get the same scoped
// ExampleDbContext.
services.AddScoped<DbContext>(p => p.GetRequiredService<ExampleDbContext>());

// The platform's services (stubs/).
services.Configure<BrirariaOptions>(configuration.GetSection("Briraria"));
services.AddSingleton<IAppSettingsService, AppSettingsService>();
services.AddSingleton<ISecretStore, MemorySecretStore>();
services.AddSingleton<IMiddlewareContextFactory, MiddlewareContextFactory>();
services.AddScoped<IDbDateTime, DbDateTimeService>();
services.AddSingleton<BaseAutoRefreshCachingServiceDependencies>();
// SaveAsync refuses any settings type that no mapping part lists; this part lists
// JwtSigningKeysCfg.
services.AddSingleton(new AppSettingsTypeMappingServicePart([typeof(JwtSigningKeysCfg)]));
services.AddSingleton<IAppCache>(new CachingService());

services.AddHttpContextAccessor();
services.AddIdentityServices();
services.AddPasswordPolicyServices();
services.AddScoped<IUserManager<ExampleUser, long>, ExampleUserManager>();
services.AddScoped<ExampleSessionManager>();
// This line and the next resolve the one scoped ExampleSessionManager, so both interfaces share
// its instance and DbContext within a request.
services.AddScoped<ISessionManager<ExampleSession, Guid>>(p => p.GetRequiredService<ExampleSessionManager>());
services.AddScoped<ISessionManagerBase>(p => p.GetRequiredService<ExampleSessionManager>());
services.AddScoped<IBrirariaIdentityManager, ExampleIdentityManager>();
services.AddScoped<IHttpIdentityHelper, ExampleHttpIdentityHelper>();
services.AddScoped<SessionCookieAuthenticationEvents<ExampleSession, Guid, long>>();

// Makes the main cookie scheme the default for authentication.
var authentication = services.AddAuthentication(BrirariaAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(BrirariaAuthenticationDefaults.AuthenticationScheme, o =>
    {
        o.Cookie = new BrirariaPlatformCookieBuilder();
        // With a SessionStore set, the cookie holds a key to the ticket that TicketStore keeps,
        // not the ticket itself.
        o.SessionStore = new TicketStore(BrirariaAuthenticationDefaults.AuthenticationScheme);
        o.TicketDataFormat = new UnsecureTicketDataFormat(BrirariaAuthenticationDefaults.AuthenticationScheme);
        o.CookieManager = new CookieManager();
        // EventsType is resolved from the container for each request, which is why the events
        // class is registered as scoped above.
        o.EventsType = typeof(SessionCookieAuthenticationEvents<ExampleSession, Guid, long>);
    })
    .AddCookie(BrirariaAuthenticationDefaults.TmpAuthenticationScheme, o => o.Cookie = new BrirariaPlatformCookieBuilder(true))
    .AddScheme<AuthenticationSchemeOptions, NegotiateStandInHandler>(NegotiateStandInHandler.AuthenticationType, null);
// Each OpenId provider of the settings: the cookie scheme named after it keeps what the provider told.
foreach (var provider in configuration.GetSection("AppSettings:OpenIdSettings").GetChildren().Select(p => p.Key))
{
    // For a provider "Main", the cookie scheme "Main" forwards challenges to "Main.Provider",
    // whose handler signs in to "Main".
    authentication
        .AddCookie(provider, o => o.ForwardChallenge = provider + ".Provider")
        .AddScheme<OpenIdProviderStandInOptions, OpenIdProviderStandInHandler>(provider + ".Provider", o => o.SignInScheme = provider);
}
services.AddControllers();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // EnsureCreatedAsync creates the database and its tables when missing and leaves an existing
    // schema as it is.
    await scope.ServiceProvider.GetRequiredService<ExampleDbContext>().Database.EnsureCreatedAsync();
}
foreach (var scheme in new[] { BrirariaAuthenticationDefaults.AuthenticationScheme, BrirariaAuthenticationDefaults.TmpAuthenticationScheme })
{
    // Cookie names are settled after Build, once the options can be read from the container, for
    // both the main and the temporary scheme.
    BrirariaPlatformCookieBuilder.EnsureCookieName<CookieAuthenticationOptions>(app.Services, scheme, o => o.Cookie);
}
// A signing key for tokens, when there is no active one.
var jwtHelperService = app.Services.GetRequiredService<IJwtHelperService>();
// A null or empty list of active keys leads to a new key being generated and saved.
if (!((await jwtHelperService.GetActiveSigningKeysAsync())?.Any() ?? false))
{
    await app.Services.GetRequiredService<IAppSettingsService>().SaveAsync(await jwtHelperService.GenerateSecurityKeyAsync());
}

// An empty or missing BaseAppPath leaves the request path unchanged.
app.UsePathBase(configuration["Briraria:BaseAppPath"]);
app.UseAuthentication();
// A temporary sign-in and a Windows sign-in join the regular one in the request's user.
app.Use(async (context, next) =>
{
    foreach (var scheme in new[] { BrirariaAuthenticationDefaults.TmpAuthenticationScheme, NegotiateStandInHandler.AuthenticationType })
    {
        // This must come after UseAuthentication, which has already set context.User from the
        // default scheme, and before MapControllers, so that actions see the merged user.
        var result = await context.AuthenticateAsync(scheme);
        if (result.Succeeded)
        {
            // The identities of each scheme that succeeds are appended; a scheme that fails is
            // skipped without error.
            context.User.AddIdentities(result.Principal.Identities);
        }
    }
    await next();
});
app.MapControllers();
app.Run();

public partial class Program;
