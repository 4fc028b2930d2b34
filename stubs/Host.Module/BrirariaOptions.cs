// Stand-in for the platform package Briraria.Platform.Host.Module, which cannot be had here: the
// host's options and the application's base path.
using Briraria.Platform.Host.Module.Options;
using Microsoft.AspNetCore.Http;

namespace Briraria.Platform.Host.Module.Options
{
    /// <summary>
    /// Options of the platform host, bound from the configuration section "Briraria".
    /// </summary>
    public class BrirariaOptions
    {
        /// <summary>
        /// Path under which the application is served, such as /identity.
        /// </summary>
        public string? BaseAppPath { get; set; }
    }
}

namespace Briraria.Platform.Host.Module
{
    public static class BrirariaOptionsExtensions
    {
        /// <summary>
        /// The application's base path: the configured one, else the path base of the request.
        /// </summary>
        public static string? GetBaseAppPath(this BrirariaOptions options, HttpContext context)
        {
            return string.IsNullOrEmpty(options.BaseAppPath) ? context.Request.PathBase.Value : options.BaseAppPath;
        }
    }
}
