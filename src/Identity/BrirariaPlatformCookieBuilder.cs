using Briraria.Platform.AppSettings;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Host.Module.Options;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Settings.Identity;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Построитель объекта настроек Cookies + имя из настройки Briraria.Platform.Identity/SessionCookieCfg.Name +
    /// функционал определения суффикса для использования cookie SPA и legacy resource в одном домене.
    /// Также учитывает базовый путь (например, /identity) для корректной работы cookie в двух случаях:
    /// - cookie домена идентификации становится доступна legacy resource (установка в явном виде);
    /// - cookie домена идентификации создается на SPA для legacy resource (путь подтягивается автоматически при создании).
    /// </summary>
    public class BrirariaPlatformCookieBuilder : RequestPathBaseCookieBuilder
    {
        /// <summary>
        /// Признак, что имя cookie уже выполнено через <see cref="EnsureCookieName"/>.
        /// </summary>
        private bool _cookieNameSet;

        /// <summary>
        /// Суффикс в названии cookie, по которому разделяются cookies в рамках одного домена.
        /// </summary>
        private readonly string _suffix = string.Empty;

        /// <summary>
        /// Конструктор с возможностью указать признак временной cookie. В этом случае используется суффикс Temp в имени.
        /// </summary>
        public BrirariaPlatformCookieBuilder(bool isTemporary = false)
        {
            // Temporary cookies get a Temp suffix so they do not collide with the main session
            // cookie under the same configured name.
            if (isTemporary)
            {
                _suffix = "Temp";
            }
        }

        /// <summary>
        /// Конструктор с возможностью указать произвольный суффикс для имени cookie.
        /// </summary>
        public BrirariaPlatformCookieBuilder(string suffix)
        {
            // An empty or whitespace suffix would make the name equal the base cookie, so it is
            // rejected.
            if (string.IsNullOrWhiteSpace(suffix))
            {
                throw new ArgumentNullException(nameof(suffix));
            }

            _suffix = suffix;
        }

        /// <summary>
        /// Устанавливает имя cookie в зависимости от конфигурации из <see cref="SessionCookieCfg"/> и <paramref name="context"/>.
        /// </summary>
        public void EnsureCookieName(HttpContext context)
        {
            EnsureCookieName(context.RequestServices);
        }

        /// <summary>
        /// Устанавливает имя cookie в зависимости от конфигурации из <see cref="SessionCookieCfg"/>
        /// (используется при старте приложения).
        /// </summary>
        public void EnsureCookieName(IServiceProvider provider)
        {
            // The name is resolved once per builder instance; later configuration changes are not
            // picked up.
            if (_cookieNameSet)
            {
                return;
            }

            var appSettings = provider.GetRequiredService<IAppSettingsService>();
            // Blocks on the async settings call, since this runs from synchronous builder code and
            // at startup.
            var sessionCookieCfg = appSettings.GetAsync<SessionCookieCfg>().Result;

            // Without a configured name, the inherited default Name stays in place while the flag
            // is still set. Example: Name "Sess" with the Temp suffix gives "SessTemp".
            if (sessionCookieCfg != null && !string.IsNullOrWhiteSpace(sessionCookieCfg.Name))
            {
                Name = sessionCookieCfg.Name + _suffix;
            }

            _cookieNameSet = true;
        }

        /// <summary>
        /// Устанавливает наименование cookie по настройкам при загрузке приложения.
        /// </summary>
        /// <typeparam name="T">Тип настроек. Задайте <see cref="CookieAuthenticationOptions"/> для обычного встроенного механизма.</typeparam>
        /// <param name="provider">Сервис-провайдер.</param>
        /// <param name="scheme">Схема авторизации.</param>
        /// <param name="getCookieBuilder">Сервис извлекает cookie из настроек по типу <typeparamref name="T"/>.</param>
        public static void EnsureCookieName<T>(
            IServiceProvider provider,
            string scheme,
            Func<T, CookieBuilder> getCookieBuilder) where T : AuthenticationSchemeOptions
        {
            var configuration = provider.GetRequiredService<IConfiguration>();
            // Does nothing when cookie authentication is switched off in configuration.
            if (!configuration.CookieEnabled())
            {
                return;
            }

            var optionsMonitor = provider.GetService<IOptionsMonitor<T>>();
            if (optionsMonitor == null)
            {
                return;
            }

            var schemeOptions = optionsMonitor.Get(scheme);
            if (schemeOptions == null)
            {
                return;
            }

            var cookieBuilder = getCookieBuilder.Invoke(schemeOptions);
            // Only builders of this type are named; other builder types are left untouched.
            if (cookieBuilder is BrirariaPlatformCookieBuilder brirariaPlatformCookieBuilder)
            {
                brirariaPlatformCookieBuilder.EnsureCookieName(provider);
            }
        }

        /// <inheritdoc />
        public override CookieOptions Build(HttpContext context, DateTimeOffset expiresFrom)
        {
            // The name must be fixed before base.Build, which copies it into the options.
            EnsureCookieName(context);
            var result = base.Build(context, expiresFrom);
            var options = context.RequestServices.GetService<IOptions<BrirariaOptions>>()?.Value;
            string? canonicalPath = options?.GetBaseAppPath(context);
            // The application base path, for example /identity, scopes the cookie; without one the
            // cookie covers the whole site, overriding any path that base.Build computed.
            if (!string.IsNullOrEmpty(canonicalPath))
            {
                result.Path = canonicalPath;
            }
            else
            {
                result.Path = "/";
            }
            return result;
        }
    }
}
