/*
 * Constant names for the authentication schemes, the scheme-selection policies and the cookie and
 * JWT auth types. Several of these names are built at compile time from the two internal suffixes
 * declared at the end of the class.
 */
namespace Briraria.Platform.Identity.Authentication;

/// <summary>Contains information about the default authentication middleware configuration.</summary>
public sealed class BrirariaAuthenticationDefaults {

	/// <summary>Default value for <see cref="AuthenticationScheme"/></summary>
    public const string AuthenticationScheme = "BrirariaSession";

    /// <summary>
    /// Interpolated constant: with TmpAuthenticationSuffix set to "Temp", it evaluates to
    /// "BrirariaTempSession".
    /// </summary>
    public const string TmpAuthenticationScheme = $"Briraria{TmpAuthenticationSuffix}Session";

    /// <summary>
    /// Appends the public suffix to AuthenticationScheme, giving "BrirariaSessionPublic".
    /// </summary>
    public const string PublicSessionAuthenticationScheme = $"{AuthenticationScheme}{PublicSessionAuthenticationSuffix}";

    public const string Kerberos = "Kerberos";

    public const string JwtAuthenticationScheme = "BrirariaJwtSession";

    public const string TmpJwtAuthenticationScheme = $"Briraria{TmpAuthenticationSuffix}JwtSession";

    public const string TmpSchemaPolicy = "BrirariaTmpSchemaPolicy";

    public const string RegularSchemaPolicy = "BrirariaRegularSchemaPolicy";

    public const string AnySchemaPolicy = "BrirariaAnySchemaPolicy";

    public const string SmartScheme = "Smart";

    public const string AuthTypeCookie = "Cookie";
    public const string AuthTypeJwt = "Jwt";
    /// <summary>
    /// Changing either suffix also renames every composed constant built from it.
    /// </summary>
    internal const string TmpAuthenticationSuffix = "Temp";
    internal const string PublicSessionAuthenticationSuffix = "Public";
}
