using System.Security.Claims;
using Briraria.Platform.Settings.Identity;
using Microsoft.IdentityModel.Tokens;

namespace Briraria.Platform.Identity;

/// <summary>
/// Interface for <see cref="JwtHelperService"/>.
/// </summary>
public interface IJwtHelperService
{
    /// <summary>
    /// Метод получения публичноых ключей для проверки токена
    /// </summary>
    Task<IEnumerable<SecurityKey>> GetSigningKeysAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Метод генерации токена для указанной идентификации
    /// </summary>
    /// <param name="identity">указанная идентификация</param>
    /// <returns>Task string 'signedToken'</returns>
    Task<string> GenerateTokenAsync(ClaimsIdentity identity, int expireMinutes = 60, CancellationToken cancellationToken = default);

    /// <summary>
    /// Генерация нового ключа с ротацией старых
    /// </summary>
    Task<JwtSigningKeysCfg> GenerateSecurityKeyAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Возвращает список ключей, которые могут быть использованы для скрепления данных цифровой подписью
    /// </summary>
    Task<IEnumerable<BrirariaJwtSigningKey>> GetActiveSigningKeysAsync(CancellationToken cancellationToken = default);
}
