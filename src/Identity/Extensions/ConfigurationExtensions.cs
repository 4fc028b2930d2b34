/*
 * Reads the cookie and bearer authentication switches from configuration, where a missing key
 * reads as false.
 */
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.Identity.Extensions;

public static class ConfigurationExtensions
{
    public static bool CookieEnabled(this IConfiguration configuration)
    {
        var cookiesAuth = configuration.GetValue<bool>("Briraria:CookieAuthentication:Enabled");
        
        var bearerAuth = configuration.GetValue<bool>("Briraria:BearerAuthentication:Enabled");
        // When neither flag is set, cookie authentication is switched on so that one scheme stays
        // enabled: both false gives CookieEnabled true and BearerEnabled false.
        if (!cookiesAuth && !bearerAuth)
        {
            cookiesAuth = true;
        }

        return cookiesAuth;
    }

    public static bool BearerEnabled(this IConfiguration configuration)
    {
        return configuration.GetValue<bool>("Briraria:BearerAuthentication:Enabled");
    }
}
