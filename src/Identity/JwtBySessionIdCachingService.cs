using System.Security.Claims;

using Briraria.Platform.Identity.Extensions;

using LazyCache;

using Microsoft.AspNetCore.Http;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Сервис с кэшем.
    /// </summary>
    public class JwtBySessionIdCachingService
    {
        /// <summary>
        /// Prefix that keeps these cache keys apart from other entries in the shared cache.
        /// </summary>
        private const string Code = nameof(Briraria) + "." + nameof(Platform) + "." + nameof(Identity) + "." + nameof(JwtBySessionIdCachingService);

        public JwtBySessionIdCachingService(IJwtHelperService jwtHelperService, IAppCache cache)
        {
            _jwtHelperService = jwtHelperService ?? throw new ArgumentNullException(nameof(jwtHelperService));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        private readonly IAppCache _cache;

        private readonly IJwtHelperService _jwtHelperService;

        /// <summary>
        /// Извлекает jwt.
        /// </summary>
        /// <param name="context">Контекст HTTP.</param>
        public async Task<string> GetAsync(HttpContext context)
        {
            // Проверяем заголовки запроса.
            string? jwt = context.Request.Headers.Authorization.FirstOrDefault(p => p?.StartsWith("Bearer ") ?? false);
            if (jwt != null)
            {
                // Strips the 7-character "Bearer " prefix. Example: "Bearer abc" gives "abc". The
                // prefix match is case sensitive.
                return jwt[7..];
            }

            // Извлекаем данные для последующего извлечения токена.
            return await GetAsync(context.User, context.RequestAborted);
        }

        /// <summary>
        /// Извлекает jwt из кэша или формирует новый для сессии пользователя. Получить из заголовков в данном случае нет возможности,
        /// так как процесс внутренний.
        /// </summary>
        /// <param name="principal">Информация о текущем авторизованном пользователе.</param>
        /// <param name="cancellationToken">Экземпляр для реагирования на отмену процесса.</param>
        public async Task<string> GetAsync(ClaimsPrincipal principal, CancellationToken cancellationToken = default)
        {
            var sessionId = principal.GetBrirariaSessionId();
            // Assumes the primary identity is a ClaimsIdentity; a null identity throws here.
            var identity = (ClaimsIdentity)principal.Identity!;
            // Keyed by session id, so every request in one session shares a token until the entry
            // expires.
            return await _cache.GetOrAddAsync(Code + sessionId,
                async entry =>
                {
                    // Устанавливаем пороговую кэш-доступность.
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(20);

                    // The cancellation token of the first caller is captured in the factory and
                    // can abort creation for the other callers waiting on the same entry.
                    return await _jwtHelperService.GenerateTokenAsync(identity, 60, cancellationToken);
                });
        }
    }
}
