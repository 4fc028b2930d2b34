namespace Briraria.Platform.Settings.Identity;

/// <summary>
/// Type of redirect behavior.
/// </summary>
public enum RedirectBehavior
{
    /// <summary>
    /// Перенаправлять на внешний сервис авторизации GET-ом - меняя при этом URL.
    /// </summary>
    RedirectGet,

    /// <summary>
    /// Перенаправлять на внешний сервис авторизации POST-ом - не меняя при этом URL.
    /// </summary>
    FormPost
}
