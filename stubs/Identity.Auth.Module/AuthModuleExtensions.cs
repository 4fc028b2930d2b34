// Stand-in for the platform package Briraria.Platform.Identity.Auth.Module, which cannot be had here:
// the claims and unauthorized-result helpers that the identity library forwards to.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Briraria.Platform.Identity.Auth.Module.Extensions;

public static class ClaimsPrincipalExtensions
{
    // The same claim types as Briraria.Platform.Identity.BrirariaClaimTypes, which this package cannot reference.
    private const string SessionIdClaimType = "http://schemas.vendor.example/platform/identity/claims/eossessionid";
    private const string AppNameClaimType = "http://schemas.vendor.example/platform/identity/claims/eosappname";
    private const string TempSignInClaimType = "http://schemas.vendor.example/platform/identity/claims/eostempsignin";

    public static string? GetBrirariaSessionId(this ClaimsPrincipal user) => user.FindFirst(SessionIdClaimType)?.Value;

    public static string? GetAppName(this ClaimsPrincipal user) => user.FindFirst(AppNameClaimType)?.Value;

    /// <summary>
    /// The name of the first authenticated identity that <paramref name="f"/> accepts.
    /// </summary>
    public static string? GetUserName(this ClaimsPrincipal user, Func<ClaimsIdentity, bool>? f = null)
    {
        return user.Identities.FirstOrDefault(p => p.IsAuthenticated && (f == null || f(p)))?.Name;
    }

    public static string? GetUserId(this ClaimsPrincipal user) => user.GetUserIdAny();

    /// <summary>
    /// The user id of any identity, a temporary sign-in included.
    /// </summary>
    public static string? GetUserIdAny(this ClaimsPrincipal user) => user.FindFirst(ClaimTypes.NameIdentifier)?.Value;

    /// <summary>
    /// The user id of an authenticated identity that is not a temporary sign-in.
    /// </summary>
    public static string? GetUserIdRegular(this ClaimsPrincipal user)
    {
        return user.Identities
            .FirstOrDefault(p => p.IsAuthenticated && !p.HasClaim(c => c.Type == TempSignInClaimType))
            ?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
    }
}

public static class HttpContextExtensions
{
    private const string ErrorCodeItem = "Briraria.Platform.Identity.Auth.ErrorCode";
    private const string ErrorMessageItem = "Briraria.Platform.Identity.Auth.ErrorMessage";

    public static void SetNoSessionCookieMessage(this HttpContext context, string? message = null)
    {
        SetError(context, "NoSessionCookie", message ?? "Cookie сессии отсутствует.");
    }

    public static void SetNoSessionMessage(this HttpContext context, string? message = null)
    {
        SetError(context, "NoSession", message ?? "Сессия не найдена.");
    }

    /// <summary>
    /// A 401 result with the error code and message set before in the request, if any.
    /// </summary>
    public static UnauthorizedWithDetailsResult GetErrorCodeAndMessage(this HttpContext context)
    {
        return new UnauthorizedWithDetailsResult(context.Items[ErrorCodeItem] as string, context.Items[ErrorMessageItem] as string);
    }

    public static IActionResult UnauthorizedWithDetails(this HttpContext context) => context.GetErrorCodeAndMessage();

    private static void SetError(HttpContext context, string code, string message)
    {
        context.Items[ErrorCodeItem] = code;
        context.Items[ErrorMessageItem] = message;
    }

    public class UnauthorizedWithDetailsResult : ObjectResult
    {
        public UnauthorizedWithDetailsResult(string? code, string? message) : base(new { code, message })
        {
            StatusCode = StatusCodes.Status401Unauthorized;
        }
    }
}
