/*
 * Session cookie settings holding only the cookie name.
 */
namespace Briraria.Platform.Settings.Identity;

public class SessionCookieCfg {
    public string Name { get; init; } = null!;
}
