/*
 * Session settings holding only the session timeout in minutes.
 */
namespace Briraria.Platform.Settings.Identity;

public class SessionCfg {
    public long TimeoutInMinutes { get; init; }
}
