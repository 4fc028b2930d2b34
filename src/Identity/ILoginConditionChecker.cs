using Briraria.Platform.Identity.Model;

using Microsoft.AspNetCore.Http;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Проверяет дополнительные условия, при входе через сервис.
    /// Позволяет определить условия входа, например, разворачивание на какую-то страницу.
    /// </summary>
    public interface ILoginConditionChecker
    {
        /// <summary>
        /// Проверяет условия входа.
        /// </summary>
        /// <param name="model">Объект, определяющий модель входа.</param>
        /// <param name="context">Контекст HTTP.</param>
        /// <param name="cancellationToken">Маркер отмены операции.</param>
        /// <returns>Результат проверки условий входа.</returns>
        Task<BrirariaSignInResult> CheckLoginConditionAsync(ILoginModel model, HttpContext context, CancellationToken cancellationToken = default);

        /// <summary>
        /// Проверяет дополнительные условия, перед входом на внутрениие страницы.
        /// </summary>
        Task<BrirariaSignInResult> FixLoginConditionAsync(LoginConditionParamsModelBase? loginConditionParams, HttpContext context, CancellationToken cancellationToken = default)
            => Task.FromResult<BrirariaSignInResult>(null!);
    }
}
