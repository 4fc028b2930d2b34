using Briraria.Platform.AppSettings.Abstractions;

namespace Briraria.Platform.Settings.Identity;

/// <summary>
/// Настройки аутентификации через OpenID
/// </summary>
public sealed class OpenIdSettings : RemoteAuthSettings {
    /// <summary>
    /// Источник настроек для работы с OpenID.
    /// </summary>
    public string MetadataAddress { get; init; } = null!;

    /// <summary>
    /// Обязателен ли протокол HTTPS для чтения конфигурации OpenId (и нужны ли настройки SSL). 
    /// В разработке может быть false. В промышленной эксплуатации true.
    /// </summary>
    public bool RequireHttpsMetadata { get; init; }

    /// <summary>
    /// Полный путь, по которому пользователь будет перенаправляться после успешной аутентификации в провайдере OpenId.
    /// </summary>
    public string OIDCRedirectUri { get; init; } = null!;

    /// <summary>
    /// Секрет для аутентификации на сервере OpenID
    /// </summary>
    public Secret? ClientSecret { get; init; } = null!;
}
