namespace Briraria.Platform.Identity.Constants;

/// <summary>
/// Class to store custom claim types.
/// </summary>
public static class BrirariaJwtConstants
{
    /// <summary>
    /// Издатель.
    /// </summary>
    public const string Issuer = "Briraria.Platform.Jwt";
    
    /// <summary>
    /// Аудитория
    /// </summary>
    public const string Audience = "Briraria.Platform.Audience";
    
    /// <summary>
    /// Время жизни
    /// </summary>
    public const long DefaultSignExpireMinutes = 60 * 2;

    /// <summary>
    /// Сколько минут осталось подходить к завершению жизни сессии, чтобы запустить обновление токена  
    /// </summary>
    public const long DefaultSignRefreshThresholdInMin = 20;
}
