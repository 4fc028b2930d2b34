/*
 * One permitted session user entry: its user id and an automatic flag.
 */
namespace Briraria.Platform.Settings.Identity {
    public class AppSessionUser {
        public string UserId { get; init; } = null!;
        public bool IsAutomatic { get; init; }
    }
}
