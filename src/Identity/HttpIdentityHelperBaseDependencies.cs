using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Набор зависимостей для <see cref="HttpIdentityHelperBase"/>.
    /// </summary>
    public class HttpIdentityHelperBaseDependencies
    {
        /// <summary>
        /// Сервис с кэшем.
        /// </summary>
        public JwtBySessionIdCachingService JwtBySessionIdCachingService { get; }

        /// <summary>
        /// Конфигурация.
        /// </summary>
        public IConfiguration? Configuration { get; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public HttpIdentityHelperBaseDependencies(JwtBySessionIdCachingService jwtBySessionIdCachingService, IConfiguration? configuration)
        {
            JwtBySessionIdCachingService = jwtBySessionIdCachingService;
            Configuration = configuration;
        }
    }
}
