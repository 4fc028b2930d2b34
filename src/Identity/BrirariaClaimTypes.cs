namespace Briraria.Platform.Identity;

/// <summary>
/// Class to store custom claim types.
/// </summary>
public static class BrirariaClaimTypes
{
    /// <summary>
    /// SessionId claim.
    /// </summary>
    public const string BrirariaSessionId = "http://schemas.vendor.example/platform/identity/claims/eossessionid";
    /// <summary>
    /// SignInMethod claim store authentication scheme.
    /// </summary>
    public const string BrirariaSignInMethod = "http://schemas.vendor.example/platform/identity/claims/eossigninmethod";
    /// <summary>
    /// Claim for backend address identificator
    /// </summary>
    public const string BrirariaBackendAddres = "http://schemas.vendor.example/platform/identity/claims/eosbackendaddres";
    /// <summary>
    /// Клейм для названия приложения
    /// </summary>
    public const string BrirariaAppName = "http://schemas.vendor.example/platform/identity/claims/eosappname";
    /// <summary>
    /// Claim that marks a temporary sign-in.
    /// </summary>
    public const string BrirariaTempSignIn = "http://schemas.vendor.example/platform/identity/claims/eostempsignin";
}
