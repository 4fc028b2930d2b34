using System.Collections.Generic;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Зависимости для принятия решения о входе на стороне Identity-ресурса.
    /// </summary>
    public class BrirariaIdentityManagerDependencies
    {
        /// <summary>
        /// Источник первоначальных данных для предзаполнения формы ввода внешней ссылки
        /// </summary>
        public IEnumerable<IRemoteSettingsExtractor> RemoteAuthSettingsExtractors { get; }

        /// <summary>
        /// Сервис доступа к <see cref="HttpContext"/>.
        /// </summary>
        public IHttpContextAccessor ContextAccessor { get; }

        /// <summary>
        /// Сервис формирования JWT.
        /// </summary>
        public IJwtHelperService? JwtHelperService { get; }

        /// <summary>
        /// Проверяльщики разных случаев для дойствия входа. Любой может вернуть отрицательный результат (содержит URL или просто описание ошибки).
        /// Отрицательный результат ответит на попытку входа.
        /// </summary>
        public IEnumerable<ILoginConditionChecker> LoginConditionCheckers { get; }

        /// <summary>
        /// Конфигурация
        /// </summary>
        public IConfiguration Configuration { get; }

        /// <summary>
        /// Конструктор с заполнением свойств значениями.
        /// </summary>
        public BrirariaIdentityManagerDependencies(
            IEnumerable<IRemoteSettingsExtractor> remoteAuthSettingsExtractors,
            IHttpContextAccessor contextAccessor,
            IJwtHelperService jwtHelperService,
            IEnumerable<ILoginConditionChecker> loginConditionCheckers,
            IConfiguration configuration)
        {
            // Every value is stored exactly as passed; the constructor checks nothing, so a null
            // collection or accessor only surfaces when a consumer enumerates or dereferences it.
            RemoteAuthSettingsExtractors = remoteAuthSettingsExtractors;
            ContextAccessor = contextAccessor;
            // The property is nullable although the parameter is not, so consumers must still
            // handle a missing JWT helper.
            JwtHelperService = jwtHelperService;
            LoginConditionCheckers = loginConditionCheckers;
            Configuration = configuration;
        }
    }
}
