namespace Briraria.Platform.Identity;

/// <summary>
/// Consts for external authentication with providers.
/// </summary>
public static class ExternalConstants
{
    /// <summary>
    /// AuthenticationProperties value for the authentication provider.
    /// </summary>
    public const string LOGIN_PROVIDER_KEY = "LoginProvider";
}
