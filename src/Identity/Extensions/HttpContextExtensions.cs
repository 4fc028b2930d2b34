using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

namespace Briraria.Platform.Identity.Extensions;

/// <summary>
/// Extensions class for <see cref="HttpContext"/>.
/// </summary>
public static class HttpContextExtensions
{
    /// <summary>
    /// Sets the message in the request which is used in the <see cref="SessionCookieRequiredAttribute"/>
    /// to return the error code and the error message.
    /// </summary>
    /// <param name="context">Current instance of <see cref="HttpContext"/>.</param>
    /// <param name="message">Message to set.</param>
    [Obsolete("Используйте метод из Briraria.Platform.Identity.Auth.Module")]
    public static void SetNoSessionCookieMessage(this HttpContext context, string? message = null) => Briraria.Platform.Identity.Auth.Module.Extensions.HttpContextExtensions.SetNoSessionCookieMessage(context,message);
    /// <summary>
    /// Sets the message in the request which is used in the <see cref="SessionRequiredAttribute"/>
    /// to return the error code and the error message.
    /// </summary>
    /// <param name="context">Current instance of <see cref="HttpContext"/>.</param>
    /// <param name="message">Message to set.</param>
    [Obsolete("Используйте метод из Briraria.Platform.Identity.Auth.Module")]
    public static void SetNoSessionMessage(this HttpContext context, string? message = null) => Briraria.Platform.Identity.Auth.Module.Extensions.HttpContextExtensions.SetNoSessionMessage(context, message);
    /// <summary>
    /// Returns the result of type <see cref="UnauthorizedWithDetailsResult"/>
    /// with the error code and the error message, if they were set.
    /// </summary>
    /// <param name="context">Current instance of <see cref="HttpContext"/>.</param>
    /// <returns>A new instance of <see cref="UnauthorizedWithDetailsResult"/></returns>
    [Obsolete("Используйте метод из Briraria.Platform.Identity.Auth.Module")]
    public static Briraria.Platform.Identity.Auth.Module.Extensions.HttpContextExtensions.UnauthorizedWithDetailsResult GetErrorCodeAndMessage(this HttpContext context) => Briraria.Platform.Identity.Auth.Module.Extensions.HttpContextExtensions.GetErrorCodeAndMessage(context);
    /// <summary>
    /// Returns the result of type <see cref="UnauthorizedWithDetailsResult"/>
    /// with error message, if it was set.
    /// </summary>
    /// <param name="context">Current instance of <see cref="HttpContext"/>.</param>
    /// <returns>A new instance of <see cref="UnauthorizedWithDetailsResult"/></returns>
    [Obsolete("Используйте метод из Briraria.Platform.Identity.Auth.Module")]
    public static IActionResult UnauthorizedWithDetails(this HttpContext context) => Briraria.Platform.Identity.Auth.Module.Extensions.HttpContextExtensions.UnauthorizedWithDetails(context);
    /// <summary>
    /// Возвращает уникальный адрес бэкенда в формате 'IpAdress:Port'
    /// </summary>
    public static string GetBackendAddress(this HttpContext context)
    {
        // The connection feature may be absent, and the null-conditional chain below then leaves
        // both ip and port null.
        var connectionFeature = context.Features.Get<IHttpConnectionFeature>();

        var ip = connectionFeature?.LocalIpAddress?.ToString();
        if(ip != null && ip.StartsWith("127."))
            ip = "localhost";
        var port = connectionFeature?.LocalPort;

        // Null ip concatenates as empty and a null int? prints as empty, so a missing feature
        // yields just ":".
        return ip + ":" + port.ToString();
    }
}
