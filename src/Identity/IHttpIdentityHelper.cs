using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Briraria.Platform.Identity;

/// <summary>
/// Interface for an HTTP identity helper.
/// </summary>
public interface IHttpIdentityHelper
{
#pragma warning disable CA1716, RCS1046 // Identifiers should not match keywords
    /// <summary>
    /// Adds a session cookie to the HTTP request.
    /// </summary>
    /// <param name="context">An instance of <see cref="HttpContext"/>.</param>
    /// <param name="message">An instance of <see cref="HttpRequestMessage"/>.</param>
    [Obsolete("Используйте метод ApplySessionHeadersAsync")]
    public void ApplySessionCookie(HttpContext context, HttpRequestMessage message);
#pragma warning restore CA1716, RCS1046 // Identifiers should not match keywords
    /// <summary>
    /// Adds a session cookie to an HTTP request.
    /// </summary>
    /// <param name="principal">An instance of <see cref="ClaimsPrincipal"/>.</param>
    /// <param name="message">An instance of <see cref="HttpRequestMessage"/>.</param>
    /// <param name="cancellationToken">Task cancellation token.</param>
    [Obsolete("Используйте метод ApplySessionHeadersAsync")]
    public Task ApplySessionCookieAsync(ClaimsPrincipal principal, HttpRequestMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the obsolete ApplySessionCookie overload that takes HttpContext, as its Obsolete
    /// message directs.
    /// </summary>
    Task ApplySessionHeadersAsync(HttpContext context, HttpRequestMessage message);

    /// <summary>
    /// Overload for a bare ClaimsPrincipal; unlike the HttpContext overload, it accepts a
    /// cancellation token.
    /// </summary>
    Task ApplySessionHeadersAsync(ClaimsPrincipal principal, HttpRequestMessage message, CancellationToken cancellationToken = default);
}
