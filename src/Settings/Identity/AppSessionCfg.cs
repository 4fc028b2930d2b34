/*
 * Init-only settings listing the users permitted for application sessions.
 */
namespace Briraria.Platform.Settings.Identity {
    public class AppSessionCfg {
        public IReadOnlyList<AppSessionUser> AllowedUsers { get; init; } = null!;
    }
}
