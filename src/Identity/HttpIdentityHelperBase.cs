using System.Net.Http.Headers;
using System.Security.Claims;

using Briraria.Platform.Identity.Extensions;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Реализация <see cref="IHttpIdentityHelper"/>, которые учитывают настройки выбора аутентификации: через cookie или jwt.
    /// </summary>
    public abstract class HttpIdentityHelperBase : IHttpIdentityHelper
    {
        /// <summary>
        /// Наименование cookie сессии.
        /// </summary>
        protected abstract string SessionCookieName { get; }

        /// <summary>
        /// Кэширующий сервис JWT.
        /// </summary>
        protected JwtBySessionIdCachingService JwtBySessionIdCachingService { get; }

        /// <summary>
        /// Конфигурация.
        /// </summary>
        protected IConfiguration? Configuration { get; }

        /// <summary>
        /// Конструктор с зависимостями.
        /// </summary>
        public HttpIdentityHelperBase(HttpIdentityHelperBaseDependencies deps)
        {
            JwtBySessionIdCachingService = deps.JwtBySessionIdCachingService;
            Configuration = deps.Configuration;
        }

        /// <summary>
        /// Конструктор сделан для совместимости с предыдущими версиями и систем с хитрой настройкой.
        /// </summary>
        [Obsolete("Не используйте данный конструктор.")]
        public HttpIdentityHelperBase() { }

        /// <summary>
        /// Извлекает значение cookie сессии.
        /// </summary>
        protected abstract Task<string> GetSessionCookieAsync(string sessionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Добавляет запись с cookie сессии в заголовки.
        /// </summary>
        protected virtual void TryAddToHeaders(HttpRequestMessage message, string sessionCookie)
        {
            // The header is added without validation and as a single name=value pair; if a Cookie
            // header already exists, this value is added to it.
            message.Headers.TryAddWithoutValidation("Cookie", $"{SessionCookieName}={sessionCookie}");
        }

        /// <summary>
        /// Добавляет Bearer в заголовки.
        /// </summary>
        private static void TryAddBearerToHeaders(HttpRequestMessage message, string jwt)
        {
            // TryAddWithoutValidation keeps a pre-existing Authorization header, so a second
            // bearer is appended rather than replacing it.
            message.Headers.TryAddWithoutValidation("Authorization", $"Bearer {jwt}");
        }

        /// <summary>
        /// Извлекает cookie из текущего <see cref="HttpContext"/>.
        /// </summary>
        /// <remarks>После изменения на использование JWT для веб-сервисов, данный метод устарел.</remarks>
        public void ApplySessionCookie(HttpContext context, HttpRequestMessage message)
        {
            // With no session cookie in the request, nothing is added and the outgoing call goes
            // unauthenticated.
            if (!context.Request.Cookies.TryGetValue(SessionCookieName, out var cookie))
            {
                return;
            }
            TryAddToHeaders(message, cookie);
        }

        /// <summary>
        /// Проверяет какая аутентифкация подключена.
        /// </summary>
        /// <returns>True на случай JWT. False на случай, если подключена аутентификация cookies.</returns>
        /// <exception cref="NotImplementedException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        private bool CheckBearerEnabled()
        {
            // Both members are set only by the dependency constructor; the parameterless
            // constructor leaves them null, so callers must override the header methods.
            if (Configuration == null || JwtBySessionIdCachingService == null)
            {
                throw new NotImplementedException();
            }

            // Missing keys read as false. When both flags are on, bearer takes precedence.
            bool cookieEnabled = Configuration.GetValue<bool>("Briraria:CookieAuthentication:Enabled");
            bool bearerEnabled = Configuration.GetValue<bool>("Briraria:BearerAuthentication:Enabled");
            if (!cookieEnabled && !bearerEnabled)
            {
                // At least one mechanism must be enabled, otherwise no credentials could be
                // attached.
                throw new InvalidOperationException("cookie disabled and bearer disabled.");
            }

            return bearerEnabled;
        }

        /// <summary>
        /// Добавляет данные для авторизации в заголовки.
        /// </summary>
        /// <param name="context">Текущий <see cref="HttpContext"/>.</param>
        /// <param name="message">Ссылка на сообщение, которое используется в текущем запросе (<see cref="HttpClient"/>).</param>
        /// <exception cref="NotImplementedException">Сервис необходимо переопределить или инициализировать дополнительными находящимися в нем зависимостями.</exception>
        public virtual async Task ApplySessionHeadersAsync(HttpContext context, HttpRequestMessage message)
        {
            if (CheckBearerEnabled())
            {
                // An incoming bearer token is forwarded as is; otherwise a token is obtained for
                // the user's session.
                var jwt = await JwtBySessionIdCachingService.GetAsync(context);
                TryAddBearerToHeaders(message, jwt);
            }
            else
            {
                ApplySessionCookie(context, message);
            }
        }

        /// <summary>
        /// Добавляет в заголовки данные для авторизации для указанного пользователя.
        /// </summary>
        /// <param name="principal">Текущий <see cref="ClaimsPrincipal"/>.</param>
        /// <param name="message">Ссылка на сообщение, которое используется в текущем запросе (<see cref="HttpClient"/>).</param>
        /// <exception cref="NotImplementedException">Сервис необходимо переопределить или инициализировать дополнительными находящимися в нем зависимостями.</exception>
        public virtual async Task ApplySessionHeadersAsync(
            ClaimsPrincipal principal, HttpRequestMessage message, CancellationToken cancellationToken = default)
        {
            if (CheckBearerEnabled())
            {
                var jwt = await JwtBySessionIdCachingService.GetAsync(principal, cancellationToken);
                TryAddBearerToHeaders(message, jwt);
            }
            else
            {
                await ApplySessionCookieAsync(principal, message, cancellationToken);
            }
        }

        /// <summary>
        /// Добавляет запись о сессии в заголовки.
        /// </summary>
        /// <remarks>После изменения на использование JWT для веб-сервисов, данный метод устарел.</remarks>
        public async Task ApplySessionCookieAsync(
            ClaimsPrincipal principal, HttpRequestMessage message, CancellationToken cancellationToken = default)
        {
            // The session id claim must be present on the principal for the cookie value to be
            // found.
            var sessionCookie = await GetSessionCookieAsync(principal.GetBrirariaSessionId(), cancellationToken);
            TryAddToHeaders(message, sessionCookie);
        }
    }
}
