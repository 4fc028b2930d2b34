/*
 * Registers identity and password-policy services with the dependency injection container. Each
 * method returns the same collection, so the calls can be chained. AddIdentityServices registers
 * the domain-name caching service, the OS identity checker, the JWT helpers, an OpenID remote
 * settings extractor and the dependency bundles for the managers. It also maps the identity
 * settings types for app settings. AddPasswordPolicyServices adds five password rules and a
 * checker, and maps the policy settings type.
 */
using Briraria.Platform.AppCache;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Identity.OS;
using Briraria.Platform.Identity.Utils.PasswordPolicy;
using Briraria.Platform.Settings.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Identity.Extensions;

/// <summary>
/// Extension class for <see cref="IServiceCollection"/>.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Add Briraria identity related services.
    /// </summary>
    /// <param name="services">An instance of <see cref="IServiceCollection"/>.</param>
    public static IServiceCollection AddIdentityServices(this IServiceCollection services)
    {
        services.AddSingleton<DomainNetBiosToDnsNameCachingServiceOptions>();
        services.AddSingleton<DomainNetBiosToDnsNameCachingService>();
        // The factory resolves the concrete singleton registered just above, so both registrations
        // return the same instance rather than two separate caches.
        services.AddSingleton<IAutoRefreshCachingService>(provider => provider.GetRequiredService<DomainNetBiosToDnsNameCachingService>());
        services.AddSingleton<IOSIdentityChecker, OSIdentityChecker>();
        services.AddScoped<BrirariaIdentityManagerDependencies>();
        services.AddSingleton<UserManagerDependencies>();
        services.AddScoped<UserManagerDbDependencies>();
        services.AddSingleton<IRemoteSettingsExtractor, OpenIdSettingsExtractor>();
        services.AddSingleton<IJwtHelperService, JwtHelperService>();
        services.AddSingleton<JwtBySessionIdCachingService>();
        services.AddSingleton<HttpIdentityHelperBaseDependencies>();
        // The part is registered as a prebuilt instance; AddPasswordPolicyServices adds a second
        // part with its own type list.
        services.AddSingleton(new AppSettingsTypeMappingServicePart(
            [
                typeof(SystemIdentityCfg),
                typeof(SessionCookieCfg),
                typeof(OSIdentityCfg)
            ]));
        services.AddScoped<IAppSettingsChecker, SystemIdentityCfgChecker>();
        return services;
    }
    /// <summary>
    /// Add password policy related services and checkers.
    /// </summary>
    public static IServiceCollection AddPasswordPolicyServices(this IServiceCollection services)
    {
        // The container keeps every registration of IPasswordPolicyRule, so resolving
        // IEnumerable<IPasswordPolicyRule> yields all five rules in this order.
        services.AddSingleton<IPasswordPolicyRule, PasswordLengthRule>();
        services.AddSingleton<IPasswordPolicyRule, PasswordNumberOfDigitsRule>();
        services.AddSingleton<IPasswordPolicyRule, PasswordNumberOfNonAlphanumericRule>();
        services.AddSingleton<IPasswordPolicyRule, PasswordNumberOfUniqueCharsRule>();
        services.AddSingleton<IPasswordPolicyRule, PasswordUpperAndLowercaseRule>();
        services.AddSingleton<IPasswordPolicyChecker, PasswordPolicyChecker>();
        services.AddSingleton(new AppSettingsTypeMappingServicePart([typeof(PasswordPolicyCfg)]));
        return services;
    }
}
