/*
 * Authentication settings naming the default method and the allowed methods, plus two fixed string
 * constants.
 */
namespace Briraria.Platform.Settings.Identity;

public class AuthenticationCfg {
    public const string RequestHeaderName = "BrirariaLoginType";
    public const string AuthTypeLogin = "System";

    public string DefaultAuthMethod { get; init; } = null!;
    public IReadOnlyList<string> AllowedAuthMethods { get; init; } = null!;
}
