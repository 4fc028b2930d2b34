namespace Briraria.Platform.Settings.Identity;

/// <summary>
/// Базовые настройки для Remote аутентификации
/// </summary>
public abstract class RemoteAuthSettings {
    /// <summary>
    /// Клиент для аутентификации на сервере OpenID
    /// </summary>
    public string ClientId { get; init; } = null!;

    /// <summary>
    /// Отображаемое название в меню Системный, Remote в клиенте.
    /// </summary>
    public string DisplayName { get; init; } = null!;

    /// <summary>
    /// Всплывающий текст при наведении курсора кнопки Сменить на LDAP или OpenID в меню Системный, Remote в клиенте.
    /// </summary>
    public string TitleText { get; init; } = null!;

    /// <summary>
    /// Путь к файлу картинки для кнопки "Привязать к учётной записи" из wwwroot.
    /// </summary>
    public string BindImgSrc { get; init; } = null!;

    /// <summary>
    /// Путь к файлу картинки для кнопки входа в систему из wwwroot.
    /// </summary>
    public string LoginImgSrc { get; init; } = null!;

    /// <summary>
    /// Режим перенаправления. Main - перенаправляется кнопкой, AppendButton - как дополнительная кнопка.
    /// </summary>
    public RedirectBehavior? RedirectBehavior { get; init; }

    /// <summary>
    /// Идентификатор OpenId клиента.
    /// </summary>
    public string ClientClaimId { get; init; } = null!;

    /// <summary>
    /// Описание для идентификатора OpenId клиента.
    /// </summary>
    public string ClientClaimDescription { get; init; } = null!;
}
