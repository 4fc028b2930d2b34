using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Briraria.Platform.Identity.Model;

using Microsoft.AspNetCore.Authentication;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Объект, определяющий основные абстрактные процедуры сервиса входа для учетной системы.
    /// </summary>
    public interface IBrirariaIdentityManager
    {
        /// <summary>
        /// Формирует свойства аутентификации для входа через внешнего провайдера OpenId.
        /// </summary>
        AuthenticationProperties ConfigureOpenIdAuthenticationProperties(string externalProvider, string redirectUrl, IDictionary<string, string> extraProperties);

        /// <summary>
        /// Выполняет вход по стандартному алгоритму.
        /// </summary>
        Task<BrirariaSignInResult> PasswordSignInAsync(ILoginModel model, string userName, string password, string scheme, bool isPersistent, CancellationToken cancellationToken = default);

        /// <summary>
        /// Выполняет вход по схеме OpenId.
        /// </summary>
        Task<BrirariaSignInResult> OpenIdSignInAsync(ILoginModel model, string scheme, bool isPersistent, CancellationToken cancellationToken = default);

        /// <summary>
        /// Проверяет дополнительные условия входа.
        /// </summary>
        Task<BrirariaSignInResult?> FixLoginConditionAsync(LoginConditionParamsModelBase loginConditionParams, string scheme, bool isPersistent, CancellationToken cancellationToken = default);

        /// <summary>
        /// Выполняет вход по схеме Windows.
        /// </summary>
        Task<BrirariaSignInResult> WindowsSignInAsync(ILoginModel model, string scheme, bool isPersistent, CancellationToken cancellationToken = default);

        /// <summary>
        /// Выполняет выход.
        /// </summary>
        /// <param name="scheme">Схема, которая была настроена в Identity resource.</param>
        Task SignOutAsync(string scheme, CancellationToken cancellationToken = default);

        /// <summary>
        /// Возвращает схему по умолчанию.
        /// </summary>
        string GetDefaultScheme();

        /// <summary>
        /// Возвращает схему JWT по умолчанию.
        /// </summary>
        string? GetDefaultJwtScheme()
        {
            // The default implementation reports no JWT scheme, so implementers opt in by
            // overriding.
            return null;
        }

        /// <summary>
        /// Возвращает строку возврата, если она была указана в параметре returnUrl.
        /// Если не указана, то ищет ReturnUrl с дополнительным параметром sid, 
        /// который должен содержать ключ из таблицы BrirariaSchAuth (создается при обращении к редиректу в resource /Identity/BrirariaAuth
        /// ), и получает там url.
        /// </summary>
        Task<string> GetReturnUrlAsync(ILoginModel model, CancellationToken cancellationToken = default);

        /// <summary>
        /// Проверяет наличие активной сессии входа пользователя платформы 
        /// </summary>
        /// <param name="returnUrl">Адрес перенаправления после входа в платформу</param>
        Task<(bool hasActiveSession, string redirectUrl)> HasActiveSessionAsync(string returnUrl, CancellationToken cancellationToken = default)
            => Task.FromResult((false, ""));
    }
}
