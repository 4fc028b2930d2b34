/*
 * Exposes ClaimsPrincipal helpers in this namespace by passing each call unchanged to the method
 * of the same name in the auth module's ClaimsPrincipalExtensions, so results and null handling
 * are whatever that class gives.
 */
using System.Security.Claims;
using AuthModuleClaimsPrincipalExtensions = Briraria.Platform.Identity.Auth.Module.Extensions.ClaimsPrincipalExtensions;

namespace Briraria.Platform.Identity.Extensions;

public static class ClaimsPrincipalExtensions
{
    public static string? GetBrirariaSessionId(this ClaimsPrincipal user)
    {
        return AuthModuleClaimsPrincipalExtensions.GetBrirariaSessionId(user);
    }
    
    public static string? GetAppName(this ClaimsPrincipal user)
    {
        return AuthModuleClaimsPrincipalExtensions.GetAppName(user);
    }

    /// <summary>
    /// The optional filter f is handed through as is; which identities it selects is decided by the
    /// auth module.
    /// </summary>
    public static string? GetUserName(this ClaimsPrincipal user, Func<ClaimsIdentity, bool>? f = null)
    {
        return AuthModuleClaimsPrincipalExtensions.GetUserName(user, f);
    }

    /// <summary>
    /// Callers are pointed to GetUserIdAny or GetUserIdRegular, each of which forwards to its own
    /// module method.
    /// </summary>
    [Obsolete("Используйте GetUserIdAny или GetUserIdRegular")]
    public static string? GetUserId(this ClaimsPrincipal user)
    {
        return AuthModuleClaimsPrincipalExtensions.GetUserId(user);
    }

    public static string? GetUserIdAny(this ClaimsPrincipal user)
    {
        return AuthModuleClaimsPrincipalExtensions.GetUserIdAny(user);
    }

    public static string? GetUserIdRegular(this ClaimsPrincipal user)
    {
        return AuthModuleClaimsPrincipalExtensions.GetUserIdRegular(user);
    }
}
