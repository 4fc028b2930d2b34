/*
 * Issues signed JWTs and manages the signing keys behind them. Key records (algorithm type, secret
 * reference, expiry) come from app settings as JwtSigningKeysCfg, while the key material is read
 * from the secret store by that reference. A JwtSigningCfg with algorithm, key lifetime and
 * refresh threshold is loaded once per instance and shared by all methods. Tokens are signed with
 * the last active key of the configured algorithm. GenerateSecurityKeyAsync stores a new secret
 * and returns a config of active keys plus the new one, without writing it to settings.
 */
namespace Briraria.Platform.Identity;

using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Briraria.Platform.AppSettings;
using Briraria.Platform.AppSettings.Abstractions;
using Briraria.Platform.Identity.Constants;
using Briraria.Platform.Identity.Enums;
using Briraria.Platform.Identity.JwtSecurityKey;
using Briraria.Platform.Settings.Identity;
using Microsoft.IdentityModel.Tokens;

public class JwtHelperService : IJwtHelperService
{
    private readonly IAppSettingsService _appSettingsService;
    private readonly ISecretStore _secretStore;
    /// <summary>
    /// On first access to Value the settings fetch starts, and every later call awaits that same
    /// task, so a faulted fetch also stays cached.
    /// </summary>
    private readonly Lazy<Task<JwtSigningCfg>> _initJwtSigningCfg;

    /// <param name="appSettingsService">Сервис настроек приложения</param>
    /// <param name="secretStore">Хранилище секретов</param>
    public JwtHelperService(IAppSettingsService appSettingsService, ISecretStore secretStore)
    {
        _appSettingsService = appSettingsService;
        _secretStore = secretStore;
        // The factory does not run here; it runs on the first await of _initJwtSigningCfg.Value.
        _initJwtSigningCfg = new(InitJwtSigningCfgAsync);
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<SecurityKey>> GetSigningKeysAsync(CancellationToken cancellationToken = default)
    {
        // Unlike GetActiveSigningKeysAsync, this returns every configured key, whatever its
        // algorithm or expiry.
        var signingKeys = await _appSettingsService.GetAsync<JwtSigningKeysCfg>(cancellationToken: cancellationToken);
        return signingKeys.SigningKeys
            .Select(async k =>
            {
                // The sequence is deferred, so secrets are fetched and parsed only when the caller
                // enumerates the result, once per key.
                var signingKeyValue = await _secretStore.GetValueAsync(k.Key, cancellationToken);
                return (SigningKeyValue: signingKeyValue, k.SigningAlgorithmType);
            })
            .Select(t => t.Result)
            .Select(k => JwtSecurityKeyHelper.ParseToSecurityKey(k.SigningKeyValue, k.SigningAlgorithmType));
    }

    /// <inheritdoc/>
    public async Task<string> GenerateTokenAsync(
        ClaimsIdentity identity,
        int expireMinutes = 60,
        CancellationToken cancellationToken = default)
    {
        // Issuer and audience are fixed constants; a validator must expect exactly these values.
        var securityTokenDescriptor = new SecurityTokenDescriptor
        {
            Issuer = BrirariaJwtConstants.Issuer,
            Audience = BrirariaJwtConstants.Audience,
            Subject = identity,
            Expires = DateTime.UtcNow.AddMinutes(expireMinutes),
            SigningCredentials = await GetSigningCredentialsAsync(cancellationToken)
        };

        // генерация токена
        var tokenHandler = new JwtSecurityTokenHandler();
        var securityToken = tokenHandler.CreateToken(securityTokenDescriptor);  // тут не async
        return tokenHandler.WriteToken(securityToken);                          // тут не async
    }
    
    /// <summary>
    /// Создание ключа для подписи 
    /// </summary>
    /// <remarks>
    /// Будет создан секрет ключа в хранилище и добавлен путь до ключа в конфигурации приложения
    /// </remarks>
    public async Task<JwtSigningKeysCfg> GenerateSecurityKeyAsync(CancellationToken cancellationToken = default)
    {
        // The algorithm and lifetime of the new key come from the cached signing config.
        var jwtSigningCfg = await _initJwtSigningCfg.Value;
        var keyValue = JwtSecurityKeyHelper.Generate(jwtSigningCfg.SigningAlgorithmType);

        // Secret.Key holds the value SetValueAsync returns, not the generated key material.
        var signingKey = new BrirariaJwtSigningKey()
        {
            SigningAlgorithmType = jwtSigningCfg.SigningAlgorithmType,
            Key = new Secret { Key = await _secretStore.SetValueAsync(keyValue.Key, cancellationToken) },
            ExpirationDate = DateTime.UtcNow.AddMinutes(jwtSigningCfg.ExpireMinutes)  // срок действия сгенерируем от текущего времени UTC
        };
        // Expired keys and keys of other algorithms are left out. For example, settings holding
        // valid key A and expired key B give [A, new key].
        var activeKeys = await GetActiveSigningKeysAsync(cancellationToken);
        // With no settings or no key list, activeKeys is null and the result holds only the new
        // key.
        return new JwtSigningKeysCfg()
        {
            SigningKeys = activeKeys?
                .Concat(new[] { signingKey })
                .ToArray() ?? [signingKey]
        };
    }

    /// <summary>
    /// Получить действивительные ключи для подписи.
    /// </summary>
    /// <param name="cancellationToken">Токен отмены</param>
    /// <returns>Список актуальных ключей подписи</returns>
    public async Task<IEnumerable<BrirariaJwtSigningKey>?> GetActiveSigningKeysAsync(
        CancellationToken cancellationToken = default)
    {
        var appJwtSetting = await _appSettingsService
            .GetAsync<JwtSigningKeysCfg>(cancellationToken: cancellationToken);

        var jwtSigningCfg = await _initJwtSigningCfg.Value;

        // A key whose ExpirationDate equals the current time still counts as active. The filter is
        // deferred, so DateTime.UtcNow is read when the result is enumerated.
        return appJwtSetting?.SigningKeys?.Where(s => s.SigningAlgorithmType == jwtSigningCfg.SigningAlgorithmType
            && s.ExpirationDate >= DateTime.UtcNow);
    }

    /// <summary>
    /// Получить учетные данные для подписи (значение + тип подписи)
    /// </summary>
    private async Task<SigningCredentials> GetSigningCredentialsAsync(CancellationToken cancellationToken)
    {
        var jwtSigningCfg = await _initJwtSigningCfg.Value;
        var algSignature = JwtSecurityKeyHelper.GetAlgSignature(jwtSigningCfg.SigningAlgorithmType);

        // Last follows list order, so the key appended most recently, as GenerateSecurityKeyAsync
        // appends, is the one that signs.
        var signingKey = (await GetActiveSigningKeysAsync(cancellationToken))!.Last();  // если не нашли ключ, то свалится тут
        var signingKeyValue = await _secretStore.GetValueAsync(signingKey.Key, cancellationToken);
        var securityKey = JwtSecurityKeyHelper.ParseToSecurityKey(signingKeyValue, signingKey.SigningAlgorithmType);
        return new(securityKey, algSignature);
    }

    /// <summary>
    /// Получить конфигурацию JWT
    /// </summary>
    private async Task<JwtSigningCfg> InitJwtSigningCfgAsync()
    {
        // The fallback config sets only the lifetime and threshold, so SigningAlgorithmType keeps
        // its default value.
        return await _appSettingsService!.GetAsync<JwtSigningCfg>()
            ?? new JwtSigningCfg
            {
                ExpireMinutes = BrirariaJwtConstants.DefaultSignExpireMinutes,
                RefreshThresholdInMin = BrirariaJwtConstants.DefaultSignRefreshThresholdInMin
            };
    }
}
