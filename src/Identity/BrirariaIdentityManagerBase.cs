using Briraria.Platform.Identity.Exceptions;
using Briraria.Platform.Identity.Extensions;
using Briraria.Platform.Identity.Localization;
using Briraria.Platform.Identity.Model;
using Briraria.Platform.Identity.Authentication;
using Briraria.Platform.Settings.Identity;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Shared sign-in flow for the password, Windows and OpenId methods. A temporary session comes
    /// first, then the login-condition checks, then the regular session or JWT. The login model
    /// picks cookie or JWT on each call.
    /// </summary>
    public class BrirariaIdentityManagerBase<TUser, TUserId> : IBrirariaIdentityManager
    {
        /// <summary>
        /// Менеджер пользователей
        /// </summary>
        protected IUserManager<TUser, TUserId> UserManager;

        /// <summary>
        /// Сервис доступа к контексту http-запроса
        /// </summary>
        protected IHttpContextAccessor ContextAccessor;

        /// <summary>
        /// Извлекатели настроек
        /// </summary>
        protected IEnumerable<IRemoteSettingsExtractor> RemoteAuthSettingsExtractors;

        /// <summary>
        /// Сервис работы с Jwt
        /// </summary>
        protected IJwtHelperService JwtHelperService { get; }

        /// <summary>
        /// Проверки условий входа
        /// </summary>
        protected IEnumerable<ILoginConditionChecker> LoginConditionCheckers { get; }

        /// <summary>
        /// Конфигурация аутентификации
        /// </summary>
        protected IConfiguration Configuration { get; }

        /// <summary>
        /// Filled on the first read of Context and reused for the life of this instance. A later
        /// request served by the same instance still sees the first context.
        /// </summary>
        private HttpContext _ctx;

        /// <summary>
        /// Http-контекст
        /// </summary>
        protected HttpContext Context
        {
            get
            {
                // A null accessor or a null HttpContext is not cached, so the lookup is tried
                // again on the next read.
                if (_ctx == null)
                {
                    _ctx = ContextAccessor?.HttpContext;
                }
                return _ctx;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="userManager">User manager</param>
        /// <param name="contextAccessor">Context accessor</param>
        [Obsolete("Используйте конструктор с передачей dependencies.")]
        public BrirariaIdentityManagerBase(IUserManager<TUser, TUserId> userManager, IHttpContextAccessor contextAccessor)
        {
            // With this constructor JwtHelperService, LoginConditionCheckers, Configuration and
            // RemoteAuthSettingsExtractors stay null. Members that read JwtHelperService or
            // Configuration need the other constructor.
            UserManager = userManager;
            ContextAccessor = contextAccessor;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="userManager">Менеджер пользователей</param>
        /// <param name="deps">зависимости</param>
        public BrirariaIdentityManagerBase(IUserManager<TUser, TUserId> userManager, BrirariaIdentityManagerDependencies deps)
        {
            // Only userManager is checked. deps must be non-null. Its checkers and extractors may
            // be null, as they are tested before use.
            UserManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            ContextAccessor = deps.ContextAccessor;
            RemoteAuthSettingsExtractors = deps.RemoteAuthSettingsExtractors;
            JwtHelperService = deps.JwtHelperService;
            LoginConditionCheckers = deps.LoginConditionCheckers;
            Configuration = deps.Configuration;
        }

        /// <summary>
        /// Получить информацию о внешней аутентификации
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected virtual async Task<AuthenticationTicket> GetOpenIdLoginInfoAsync(string scheme, CancellationToken cancellationToken = default)
        {
            var result = await Context.AuthenticateAsync(scheme);
            if (!result.Succeeded)
            {
                return null;
            }
            var items = result?.Properties?.Items;
            // The ticket is accepted only when its properties carry the provider key set to
            // exactly this scheme, as ConfigureOpenIdAuthenticationProperties writes it. A missing
            // or different provider returns null, just like a failed authentication.
            if (items == null || !items.ContainsKey(ExternalConstants.LOGIN_PROVIDER_KEY) || items[ExternalConstants.LOGIN_PROVIDER_KEY] != scheme)
            {
                return null;
            }

            return result?.Ticket;
        }

        /// <summary>
        /// Создать базовое удостоверение
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="additionalClaims">Дополнительные Claims</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected async Task<ClaimsIdentity> CreateClaimsIdentityAsync(string scheme, ICollection<Claim> additionalClaims = null, CancellationToken cancellationToken = default)
        {
            // The collection from UserManager is modified in place by the Add below.
            var claims = await UserManager.UserClaimsAsync(cancellationToken);
            // Reads ContextAccessor directly instead of the cached Context.
            claims.Add(new Claim(BrirariaClaimTypes.BrirariaBackendAddres, ContextAccessor.HttpContext.GetBackendAddress()));
            if (additionalClaims != null)
            {
                // Union uses Claim's default equality, which compares references. Only the very
                // same Claim instances are dropped, and a claim with equal type and value in both
                // lists is kept twice. UserManager claims come first.
                claims = claims.Union(additionalClaims).ToArray();
            }
            return new ClaimsIdentity(claims, scheme);
        }

        /// <summary>
        /// Создать базовую аутентификацию
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="additionalClaims">Дополнительные Claims</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected async Task<ClaimsPrincipal> CreateClaimsPrincipalAsync(string scheme, ICollection<Claim> additionalClaims = null, CancellationToken cancellationToken = default)
        {
            var identity = await CreateClaimsIdentityAsync(scheme, additionalClaims, cancellationToken);
            return new ClaimsPrincipal(identity);
        }

        /// <summary>
        /// Временный вход в аккаунт (используется в ходе прочей аутентификации)
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="additionalClaims">Дополнительные Claims</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected async Task TemporarySignInAsync(string scheme, ICollection<Claim> additionalClaims, CancellationToken cancellationToken = default)
        {
            // A null collection is replaced. A non-null one is modified in place, so the caller
            // sees the added marker.
            if (additionalClaims == null)
            {
                additionalClaims = new List<Claim>();
            }
            // Временный логин, маркер обработки логина поставщиком OpenId
            if (!additionalClaims.Any(p => p.Type == BrirariaClaimTypes.BrirariaTempSignIn))
            {
                additionalClaims.Add(new Claim(BrirariaClaimTypes.BrirariaTempSignIn, "true"));
            }

            // Чтобы избежать проблемы множественных временных входов, делаем безусловный signout
            await Context.SignOutAsync(scheme);

            // Clearing the temporary scheme as well before signing in keeps at most one temporary
            // session cookie.
            await Context.SignOutAsync(BrirariaAuthenticationDefaults.TmpAuthenticationScheme);
            var identity = await CreateClaimsPrincipalAsync(BrirariaAuthenticationDefaults.TmpAuthenticationScheme, additionalClaims, cancellationToken);
            var authProperties = new AuthenticationProperties
            {
                IsPersistent = false
            };
            // Not persistent, so the temporary cookie is a browser-session cookie.
            await Context.SignInAsync(BrirariaAuthenticationDefaults.TmpAuthenticationScheme, identity, authProperties);
        }

        /// <summary>
        /// Временный вход в аккаунт (используется в ходе прочей аутентификации)
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="model">Входная модель</param>
        /// <param name="additionalClaims">Дополнительные Claims</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected async Task<string> TemporarySignInAsync(string scheme, ILoginModel model, ICollection<Claim> additionalClaims, CancellationToken cancellationToken = default)
        {
            if (additionalClaims == null)
            {
                additionalClaims = new List<Claim>();
            }
            // The marker is added here without a duplicate test. On the cookie path the inner
            // overload finds it and does not add a second one. The caller's collection is modified
            // in place.
            additionalClaims.Add(new Claim(BrirariaClaimTypes.BrirariaTempSignIn, "true"));
            if (model.IsAuthTypeJwt())
            {
                var claimIdentity = await CreateClaimsIdentityAsync(BrirariaAuthenticationDefaults.TmpJwtAuthenticationScheme, additionalClaims, cancellationToken);
                // The JWT path builds the identity under the temporary JWT scheme and touches no
                // cookies. 60 is handed to GenerateTokenAsync as is.
                return await JwtHelperService.GenerateTokenAsync(claimIdentity, 60, cancellationToken);
            }
            else
            {
                await TemporarySignInAsync(scheme, additionalClaims, cancellationToken);
                // An empty string, not null, tells the caller that a cookie was issued instead of
                // a token.
                return string.Empty;
            }
        }

        /// <summary>
        /// Включен ли cookie публичной сессии (признак наличия авторизованого пользователя)
        /// </summary>
        protected virtual bool PublicSessionCookieEnabled => false;

        /// <summary>
        /// Входа в аккаунт (используется в опубликованных методах при прохождении аутентификации)
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="properties">Свойства аутентификации</param>
        /// <param name="additionalClaims">Дополнительные Claims</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected virtual async Task RegularSignInAsync(string scheme, AuthenticationProperties properties, ICollection<Claim> additionalClaims = null, CancellationToken cancellationToken = default)
        {
            // Чтобы избежать проблемы множественных временных входов, делаем безусловный signout
            await Context.SignOutAsync(BrirariaAuthenticationDefaults.TmpAuthenticationScheme);

            // Для отмены сессий, например, при блокировке пользователя делаем безусловный signout
            await Context.SignOutAsync(scheme, properties);

            // Sign-in comes after both sign-outs, so the new ticket replaces any earlier temporary
            // or regular one instead of sitting beside it.
            var identity = await CreateClaimsPrincipalAsync(scheme, additionalClaims, cancellationToken);
            await Context.SignInAsync(scheme, identity, properties);

            // Only a regular cookie sign-in writes the public cookie. Temporary sign-ins and the
            // JWT path never do.
            if (PublicSessionCookieEnabled)
            {
                SetPublicSessionCookie();
            }
        }

        /// <summary>
        /// Конструктор настроек Cookie по умолчанию
        /// </summary>
        private static RequestPathBaseCookieBuilder CookieBuilderPublic => new BrirariaPlatformCookieBuilder("Public")
        {
            SameSite = SameSiteMode.None,
            HttpOnly = false,
            SecurePolicy = CookieSecurePolicy.SameAsRequest,
            IsEssential = false,
            Name = "BrirariaSessionPublic"
        };

        /// <summary>
        /// В случае использоания основной cookie с признаком HttpOnly публичное приложение (начальная заставка)
        /// не может определится с признаком входа в систему этого пользователя.
        /// В этот cookie записывается новый guid при любом входе пользователя в систему (временном или постоянном),
        /// пример проверки в MVC маршруте: return string.IsNullOrEmpty(Request.Cookies["BrirariaSessionPublic"]) ? "Public" : "Secure";
        /// </summary>
        private void SetPublicSessionCookie()
        {
            // CookieBuilderPublic returns a new builder on every read, so Build and Name come from
            // two instances with the same settings. HttpOnly is off so page script can read the
            // value.
            var options = CookieBuilderPublic.Build(Context);
            Context.Response.Cookies.Append(CookieBuilderPublic.Name, Guid.NewGuid().ToString(), options);
        }

        private void RemovePublicSessionCookie()
        {
            var options = CookieBuilderPublic.Build(Context);
            // Deleting with the same built options keeps path and domain equal to those used by
            // Append, which the browser needs to match the cookie.
            Context.Response.Cookies.Delete(CookieBuilderPublic.Name, options);
        }

        /// <summary>
        /// Входа в аккаунт (используется в опубликованных методах при прохождении аутентификации)
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="model">Входная модель</param>
        /// <param name="properties">Свойства аутентификации</param>
        /// <param name="additionalClaims">Дополнительные Claims</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>tmpJwt</returns>
        protected virtual async Task<string> RegularSignInAsync(string scheme, ILoginModel model, AuthenticationProperties properties, ICollection<Claim> additionalClaims = null, CancellationToken cancellationToken = default)
        {
            if (model.IsAuthTypeJwt())
            {
                // This path signs out nothing and sets no public cookie. The token is built under
                // the caller's scheme, not the temporary one.
                var claimIdentity = await CreateClaimsIdentityAsync(scheme, additionalClaims, cancellationToken);
                return await JwtHelperService.GenerateTokenAsync(claimIdentity, 60, cancellationToken);
            }
            else
            {
                await RegularSignInAsync(scheme, properties, additionalClaims, cancellationToken);
                return string.Empty;
            }
        }

        /// <summary>
        /// Проверка входа в систему (логистическая дополнительная проверка)
        /// </summary>
        /// <param name="cancellationToken">Токен отмены</param>
        protected virtual Task<BrirariaSignInResult> ValidateLoginAsync(CancellationToken cancellationToken = default)
        {
            // By default every login is allowed. This runs before the password check and before
            // any temporary session.
            return Task.FromResult(BrirariaSignInResult.Success());
        }

        /// <summary>
        /// Проверить пароль
        /// </summary>
        /// <param name="password">Пароль</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected async Task<BrirariaSignInResult> ValidateUserPasswordAsync(string password, CancellationToken cancellationToken = default)
        {
            // The extra login check runs before the password is read, so a refusal here neither
            // counts an attempt nor checks the password.
            var result = await ValidateLoginAsync(cancellationToken);
            if (!result.IsSuccess)
            {
                return result;
            }

            var resCheckPassword = await UserManager.CheckPasswordAsync(password, cancellationToken);
            // Every outcome other than Valid counts as a failed attempt, including NoPassword and
            // any unlisted value. Attempts are reset only after a Valid check.
            if (resCheckPassword != CheckPasswordResult.Valid)
            {
                // Увеличиваем количество попыток и возможно блокируем аккаунт
                await UserManager.IncreaseLoginAttemptsAndBlockAsync(cancellationToken);
            }

            if (resCheckPassword == CheckPasswordResult.Invalid)
            {
                return BrirariaSignInResult.Fail(CommonErrors.WRONG_USER_NAME_PASSWORD, CommonErrors.Code.WrongUserNamePassword);
            }
            else if (resCheckPassword == CheckPasswordResult.NoPassword)
            {
                return BrirariaSignInResult.Fail(CommonErrors.NO_ACCESS, CommonErrors.Code.NoAccess);
            }
            else if (resCheckPassword != CheckPasswordResult.Valid)
            {
                return BrirariaSignInResult.Fail(CommonErrors.INVALID_RESULT, CommonErrors.Code.InvalidResult);
            }

            await UserManager.ResetLoginAttemptsAsync(cancellationToken);
            return result;
        }

        /// <summary>
        /// Получить схему по умолчанию
        /// </summary>
        public virtual string GetDefaultScheme()
        {
            return BrirariaAuthenticationDefaults.AuthenticationScheme;
        }

        /// <summary>
        /// Получить схему по умолчанию для Jwt
        /// </summary>
        public virtual string GetDefaultJwtScheme()
        {
            return BrirariaAuthenticationDefaults.JwtAuthenticationScheme;
        }

        /// <summary>
        /// Получить текущую схему
        /// </summary>
        public string GetCurrentScheme()
        {
            // Если доступно добавление Jwt в заголовок, то включаем схему управления входом Core.Cookies+Core.JwtBearer
            // т.е. при удачном входе идет дополнительное создание Cookie для последующих авторизованных запросов из web-интерфейса
            // (аналогия работы модулей на .Net 4.8)
            // если нет, то включаем только Core.JwtBearer
            if (Configuration.BearerEnabled() && Configuration.CookieEnabled())
            {
                return BrirariaAuthenticationDefaults.SmartScheme;
            }
            else if (!Configuration.BearerEnabled())
            {
                // When bearer is off, the cookie scheme is used whatever the cookie flag says.
                // Bearer with cookie gives SmartScheme, and bearer alone gives the JWT scheme.
                return GetDefaultScheme();
            }
            else
            {
                return GetDefaultJwtScheme();
            }
        }

        /// <summary>
        /// Получить URL для переадресации из кэша
        /// </summary>
        /// <param name="model">Объект-хранилище</param>
        /// <param name="cancellationToken">Токен отмены</param>
        public virtual Task<string> GetReturnUrlAsync(ILoginModel model, CancellationToken cancellationToken = default)
        {
            var returnUrl = model.ReturnUrl();
            return Task.FromResult(returnUrl);
        }

        /// <summary>
        /// Метод входа в систему по паролю (при отсутствии ошибок производится создание сессии)
        /// </summary>
        /// <param name="model">Входная модель</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="scheme">Схема</param>
        /// <param name="isPersistent">Признак долговременной сессии</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Результат входа</returns>
        public virtual async Task<BrirariaSignInResult> PasswordSignInAsync(ILoginModel model, string userName, string password, string scheme, bool isPersistent, CancellationToken cancellationToken = default)
        {
            if (userName == null)
            {
                throw new ArgumentNullException(nameof(userName));
            }
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }

            var user = await UserManager.LoadUserByUserNameAsync(userName, cancellationToken);
            if (!user)
            {
                // Same error and code as a wrong password, so the response does not tell an
                // unknown user name from a bad password. This returns before UserId is filled in.
                return BrirariaSignInResult.Fail(CommonErrors.WRONG_USER_NAME_PASSWORD, CommonErrors.Code.WrongUserNamePassword);
            }

            var result = await ValidateUserPasswordAsync(password, cancellationToken);
            if (result.IsSuccess)
            {
                // The temporary session (cookie or JWT) must exist before PostTmpSessionAsync and
                // the condition checks. It is also what the caller keeps when a condition fails.
                var tmpJwt = await TemporarySignInAsync(scheme, model, new List<Claim>
                {
                    new Claim(BrirariaClaimTypes.BrirariaSignInMethod, nameof(PasswordSignInAsync))
                }, cancellationToken);
                await PostTmpSessionAsync(null, userName, password, result, cancellationToken);
                result = await CheckLoginConditionAndSignInAsync(scheme, isPersistent, model, tmpJwt, cancellationToken);
            }
            // Filled in on failure too, once the user has been loaded.
            result.UserId = UserManager.GetUserId().ToString();
            return result;
        }

        /// <summary>
        /// Сохранить временную сессию при вызове методов входа и провалидированной аутентификации
        /// (за основу был использован механизм общения модулей на .Net 4.8 через доверительное подключение к БД)
        /// Внимание! Хранение в БД используется только до вызова RegularSignInAsync
        /// </summary>
        /// <param name="externalProvider">Намеренно убрали из метода PasswordSignInAsync, т.к. этот метод легко перехватить и создать свою
        /// сессию, избегая проверки ... а знать причину входа не обязательно </param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="result">Результат входа в систему</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected virtual Task PostTmpSessionAsync(string externalProvider, string userName, string password, BrirariaSignInResult result, CancellationToken cancellationToken = default)
        {
            // Does nothing by default. It runs after the temporary sign-in and before the
            // condition checks.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returned as the condition path when the password has expired.
        /// </summary>
        protected virtual string ChangePasswordRequiredPath => "/identity/change-password-required";

        /// <summary>
        /// Returned as the path for OpenId logins that fail.
        /// </summary>
        protected virtual string LoginPath => "/identity/login";

        /// <summary>
        /// Проверка условий входа
        /// схема аутентификации BrirariaAuthenticationDefaults.TmpAuthenticationScheme
        /// </summary>
        /// <param name="model">Входная модель</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <exception cref="ArgumentNullException">Возникает, когда аргументы равны нулю</exception>
        protected virtual async Task<BrirariaSignInResult> CheckLoginConditionAsync(ILoginModel model, CancellationToken cancellationToken = default)
        {
            // Основной веб-сервер (BrirariaPlatformApp) конструирует свой запрос на вход в систему, поэтому нет необходимости
            // вызывать обработчиков LoginConditionCheckers - они уже сделали это на своей стадии
            var fromBrirariaPlatform = Context.User.Claims.FirstOrDefault(p => p.Type == BrirariaClaimTypes.BrirariaSignInMethod);
            // Context.User is the principal authenticated for the incoming request, and a sign-in
            // made earlier in the same request does not replace it. The marker is therefore seen
            // only when the request already carries a session created by PasswordSignInAsync. The
            // LoginInputModel test covers the first form post.
            if (fromBrirariaPlatform?.Value == nameof(PasswordSignInAsync) || model is LoginInputModel)
            {
                // Отправляется из первого окна с формой аутентификации BrirariaPlatform или при использовании SDK
                var passwordExpired = await UserManager.CheckPasswordExpiredAsync(cancellationToken);
                // Only Invalid and NoAccess stop the login. Any other expiry result falls through
                // to the checkers.
                if (passwordExpired == CheckPasswordExpiredResult.Invalid)
                {
                    return BrirariaSignInResult.Fail(CommonErrors.PASSWORD_EXPIRED, CommonErrors.Code.PasswordExpired, ChangePasswordRequiredPath);
                }
                else if (passwordExpired == CheckPasswordExpiredResult.NoAccess)
                {
                    return BrirariaSignInResult.Fail(CommonErrors.PASSWORD_EXPIRED_NO_ACCESS, CommonErrors.Code.PasswordExpiredNoAccess);
                }
            }
            if (LoginConditionCheckers != null)
            {
                // Checkers run in sequence order, and the first failing result is returned while
                // later ones are skipped. A null result counts as passing, and no checkers means
                // success.
                foreach (var checker in LoginConditionCheckers)
                {
                    var checkerResult = await checker.CheckLoginConditionAsync(model, Context, cancellationToken);
                    if (checkerResult != null && !checkerResult.IsSuccess)
                    {
                        return checkerResult;
                    }
                }
            }
            return BrirariaSignInResult.Success();
        }

        /// <summary>
        /// Создать дополнительные Claims из входных данных
        /// </summary>
        /// <param name="model">Входная модель</param>
        protected virtual ICollection<Claim> CreateAdditionalClaimsFromModel(ILoginModel model)
        {
            // Сохранение полезных данных для их использования в последующем в других API-вызовах
            var additionalClaims = new List<Claim>();
            var appName = model.GetAppName();
            if (!string.IsNullOrWhiteSpace(appName))
            {
                additionalClaims.Add(new Claim(BrirariaClaimTypes.BrirariaAppName, appName));
            }
            return additionalClaims;
        }

        /// <summary>
        /// Проверить правила входа в аккаунт и создать сессию
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="isPersistent">Признак долговременной сессии</param>
        /// <param name="model">Входная модель</param>
        /// <param name="tmpJwt">Временный Jwt, возвращаемый при невыполненных условиях входа</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns></returns>
        private async Task<BrirariaSignInResult> CheckLoginConditionAndSignInAsync(string scheme, bool isPersistent, ILoginModel model,
            string tmpJwt = null, CancellationToken cancellationToken = default)
        {
            // The result returned is the one from this check. The caller's earlier result object
            // is replaced.
            var result = await CheckLoginConditionAsync(model, cancellationToken);
            // Дополнительные claim
            var additionalClaims = CreateAdditionalClaimsFromModel(model);
            if (result.IsSuccess)
            {
                // On success Jwt is the regular token, or an empty string after a cookie sign-in.
                result.Jwt = await RegularSignInAsync(scheme, model, new AuthenticationProperties { IsPersistent = isPersistent }, additionalClaims, cancellationToken);
            }
            else
            {
                // On failure the temporary credential is handed back. That is the temporary JWT,
                // an empty string if the temporary session was a cookie, or null when called from
                // FixLoginConditionAsync.
                result.Jwt = tmpJwt;
            }
            return result;
        }

        /// <summary>
        /// Запуск обработчиков LoginConditionCheckers
        /// возвращает ошибку если задана код и не определен обработчик
        /// </summary>
        /// <param name="loginConditionParams">Параметры</param>
        /// <param name="cancellationToken">Токен отмены</param>
        protected virtual async Task<BrirariaSignInResult> FixLoginConditionInnerAsync(LoginConditionParamsModelBase loginConditionParams, CancellationToken cancellationToken = default)
        {
            // With CHANGE_PASSWORD the parameters must be a
            // LoginConditionParamsChangePasswordModel. Any other type throws InvalidCastException
            // at the cast.
            if (loginConditionParams.Code == IdentityOperationCode.CHANGE_PASSWORD)
            {
                // Обработчик по умолчанию
                var changePasswordModel = (LoginConditionParamsChangePasswordModel)loginConditionParams;
                // An empty old password skips the old-password check. The policy check still
                // receives it as given.
                if (!string.IsNullOrEmpty(changePasswordModel.OldPassword))
                {
                    // Проверяем старый пароль
                    var resCheckPassword = await UserManager.CheckPasswordAsync(changePasswordModel.OldPassword, cancellationToken);
                    if (resCheckPassword != CheckPasswordResult.Valid)
                    {
                        return BrirariaSignInResult.Fail(CommonErrors.WRONG_OLD_PASSWORD, CommonErrors.Code.WrongOldPassword);
                    }
                }
                var checkPasswordPolicyResult = await UserManager.CheckPasswordPolicyAsync(changePasswordModel.Password, changePasswordModel.OldPassword, cancellationToken);
                if (!checkPasswordPolicyResult.IsSuccess)
                {
                    return BrirariaSignInResult.Fail(checkPasswordPolicyResult.Message);
                }
                // The new password is saved before the checkers run, so a later checker failure
                // does not undo it.
                await UserManager.SetPasswordAsync(changePasswordModel.Password, cancellationToken);
            }
            // Checkers run for every code, also after the default password change, with the same
            // rules as in CheckLoginConditionAsync.
            if (LoginConditionCheckers != null)
            {
                foreach (var checker in LoginConditionCheckers)
                {
                    var checkerResult = await checker.FixLoginConditionAsync(loginConditionParams,
                        Context, cancellationToken);
                    if (checkerResult != null && !checkerResult.IsSuccess)
                    {
                        return checkerResult;
                    }
                }
            }
            return BrirariaSignInResult.Success();
        }

        /// <summary>
        /// Выполнить смену пароля из кэша
        /// </summary>
        /// <param name="loginConditionParams">Параметры</param>
        /// <param name="scheme">Схема</param>
        /// <param name="isPersistent">Признак долговременной сессии</param>
        /// <param name="cancellationToken">Токен отмены</param>
        public async Task<BrirariaSignInResult> FixLoginConditionAsync(LoginConditionParamsModelBase loginConditionParams, string scheme, bool isPersistent, CancellationToken cancellationToken = default)
        {
            if (loginConditionParams.Code == null)
            {
                throw new ArgumentNullException(nameof(loginConditionParams.Code));
            }
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }

            // The user is taken from the current request's principal, not from the parameters.
            var userName = Context.User.GetUserName();
            var user = await UserManager.LoadUserByUserNameAsync(userName, cancellationToken);
            if (!user)
            {
                return BrirariaSignInResult.Fail(CommonErrors.WRONG_USER_NAME, CommonErrors.Code.WrongUserName);
            }
            var result = await FixLoginConditionInnerAsync(loginConditionParams, cancellationToken);
            // Set before the success test, so failures carry the user id too.
            result.UserId = UserManager.GetUserId().ToString();
            if (!result.IsSuccess)
            {
                return result;
            }
            // No temporary JWT is passed, so a condition that still fails here returns Jwt as
            // null. The parameters serve as the login model for the recheck.
            return await CheckLoginConditionAndSignInAsync(scheme, isPersistent, loginConditionParams, null, cancellationToken);
        }

        /// <summary>
        /// Получить имя пользователя ОС
        /// </summary>
        /// <param name="cancellationToken">Токен отмены</param>
        protected virtual Task<string> GetOsUserNameAsync(CancellationToken cancellationToken = default)
        {
            // Only identities whose authentication type is Negotiate or Kerberos are considered.
            var userName = Context.User.GetUserName(i => i.AuthenticationType == "Negotiate" || i.AuthenticationType == BrirariaAuthenticationDefaults.Kerberos);
            return Task.FromResult(userName);
        }

        /// <summary>
        /// Метод входа в систему по Windows (аутентификация использует пользователя ОС, настроики
        /// веб-сервера тоже могут иметь значение). При отсутствии ошибок производится создание сессии
        /// </summary>
        /// <param name="model">Входная модель</param>
        /// <param name="scheme">Схема</param>
        /// <param name="isPersistent">Признак долговременной сессии</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Результат входа</returns>
        public async Task<BrirariaSignInResult> WindowsSignInAsync(ILoginModel model, string scheme, bool isPersistent, CancellationToken cancellationToken = default)
        {
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }

            var userName = await GetOsUserNameAsync(cancellationToken);
            if (userName == null)
            {
                // No OS identity was found, so the message is formatted with an empty user name.
                throw new InvalidOperationException(string.Format(CommonErrors.LOGIN6, string.Empty, CommonErrors.OS));
            }
            var provider = model.ExternalProvider();
            // The OS user name is looked up as an external id under the model's provider.
            var user = await UserManager.LoadUserByExternalIdAsync(userName, provider, cancellationToken);
            if (!user)
            {
                // The failure carries the OS user name that had no match.
                var res = BrirariaSignInResult.Fail(string.Format(CommonErrors.LOGIN6, userName, CommonErrors.OS), CommonErrors.Code.LoginFailed6);
                res.UserName = userName;
                return res;
            }
            var result = await ValidateLoginAsync(cancellationToken);
            if (result.IsSuccess)
            {
                var tmpJwt = await TemporarySignInAsync(scheme, model, new List<Claim>
                {
                    new Claim(BrirariaClaimTypes.BrirariaSignInMethod, nameof(WindowsSignInAsync))
                }, cancellationToken);
                await PostTmpSessionAsync(provider, userName, null, result, cancellationToken);
                result = await CheckLoginConditionAndSignInAsync(scheme, isPersistent, model, tmpJwt, cancellationToken);
            }
            result.UserId = UserManager.GetUserId().ToString();
            result.UserName = UserManager.GetUserName();
            return result;
        }

        /// <summary>
        /// Метод входа в систему через поставщиков аутентификации, которые поддерживают внешns OpenId (при отсутствии ошибок производится создание сессии)
        /// </summary>
        /// <param name="model">Входная модель</param>
        /// <param name="scheme">Схема</param>
        /// <param name="isPersistent">Признак долговременной сессии</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Результат входа</returns>
        public virtual async Task<BrirariaSignInResult> OpenIdSignInAsync(
            ILoginModel model, string scheme, bool isPersistent, CancellationToken cancellationToken = default)
        {
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }

            var provider = model.ExternalProvider();
            var loginInfo = await GetOpenIdLoginInfoAsync(provider, cancellationToken);
            var clientClaimId = model.ClientClaimId();

            if (string.IsNullOrEmpty(clientClaimId))
            {
                // Without a client claim id, the standard NameIdentifier claim holds the external
                // id.
                clientClaimId = ClaimTypes.NameIdentifier;
            }

            var externalId = loginInfo.GetClaimValue(clientClaimId);
            if (string.IsNullOrEmpty(externalId))
            {
                throw new MissingClaimException(
                    string.Format(CommonErrors.MISSING_CLAIM, ClaimTypes.NameIdentifier), ClaimTypes.NameIdentifier);
            }

            var user = await UserManager.LoadUserByExternalIdAsync(externalId, provider, cancellationToken);
            if (!user)
            {
                // The display name from remote settings replaces the provider id in the message
                // only when it is present and non-empty.
                var providerName = provider;
                if (RemoteAuthSettingsExtractors != null)
                {
                    var foundRemoteSettings = await RemoteAuthSettingsExtractors.GetAsync(cancellationToken);
                    if (foundRemoteSettings.TryGetValue(provider, out var remoteSettings) && !string.IsNullOrEmpty(remoteSettings.DisplayName))
                    {
                        providerName = remoteSettings.DisplayName;
                    }
                }
                // This failure points back to LoginPath.
                var res = BrirariaSignInResult.Fail(
                    string.Format(CommonErrors.LOGIN6, externalId, providerName), CommonErrors.Code.LoginFailed6,
                    LoginPath, false);

                res.UserName = externalId;
                return res;
            }
            var result = await ValidateLoginAsync(cancellationToken);
            if (result.IsSuccess)
            {
                var tmpJwt = await TemporarySignInAsync(scheme, model, new List<Claim>
                {
                    new(BrirariaClaimTypes.BrirariaSignInMethod, nameof(OpenIdSignInAsync))
                }, cancellationToken);
                // PostTmpSessionAsync gets the loaded user's name, not the external id.
                await PostTmpSessionAsync(provider, UserManager.GetUserName(), null, result, cancellationToken);
                result = await CheckLoginConditionAndSignInAsync(scheme, isPersistent, model, tmpJwt, cancellationToken);
            }
            else if (result.IsFailed && result.LoginConditionPath == null)
            {
                // A failed extra check without its own path is sent back to LoginPath. A path that
                // is already set is kept.
                result.SetLoginConditionPathAndStep(LoginPath, false);
            }
            result.UserId = UserManager.GetUserId().ToString();
            result.UserName = UserManager.GetUserName();
            return result;
        }

        /// <summary>
        /// Метод выхода из системы
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <exception cref="ArgumentNullException">Возникает, когда аргументы равны нулю</exception>
        public virtual async Task SignOutAsync(string scheme, CancellationToken cancellationToken = default)
        {
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }
            // Only the given scheme is signed out. The temporary scheme is left as it is.
            await Context.SignOutAsync(scheme);

            if (PublicSessionCookieEnabled)
            {
                RemovePublicSessionCookie();
            }
        }

        /// <summary>
        /// Настроить свойства аутентификации поставщика аутентификации OpenId
        /// </summary>
        /// <param name="externalProvider">Внешний провайдер</param>
        /// <param name="redirectUrl">Redirect URL</param>
        /// <param name="extraProperties">Дополнительные свойства</param>
        public virtual AuthenticationProperties ConfigureOpenIdAuthenticationProperties(
            string externalProvider, string redirectUrl,
            IDictionary<string, string> extraProperties = null)
        {
            var properties = new AuthenticationProperties
            {
                RedirectUri = redirectUrl
            };
            // This key is what GetOpenIdLoginInfoAsync compares with the scheme when the user
            // comes back. It is written before the extra properties, so an extra entry with the
            // same key overwrites it, and the returned ticket is then rejected unless that value
            // equals the scheme.
            properties.Items[ExternalConstants.LOGIN_PROVIDER_KEY] = externalProvider;
            if (extraProperties != null)
            {
                foreach (var currentExtraProperty in extraProperties)
                {
                    properties.Items[currentExtraProperty.Key] = currentExtraProperty.Value;
                }
            }
            return properties;
        }

        /// <summary>
        /// Проверить наличие активной сессии, Service Worker web-интерфейса для Basic аутентификации
        /// использует "X-Requested-With": "XMLHttpRequest"для получения { \"active\": true, \"returnUrl\": \"string\" }
        /// и сделать перехват (необходим) на фронт-энде (пример http://localhost:4200/backend/service-worker.js)
        /// </summary>
        /// <param name="returnUrl">Url возврата</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns></returns>
        public async Task<(bool hasActiveSession, string redirectUrl)> HasActiveSessionAsync(string returnUrl, CancellationToken cancellationToken = default)
        {
            bool hasActiveSession = false;
            // A session counts only if the current scheme authenticates, the principal has a
            // non-empty session id, and its user name still loads a user.
            var authResult = await Context.AuthenticateAsync(GetCurrentScheme());
            if (authResult.Succeeded)
            {
                var brirariaSessionId = authResult.Principal?.GetBrirariaSessionId();
                if (!string.IsNullOrEmpty(brirariaSessionId))
                {
                    hasActiveSession = true;
                }
            }
            // Stays empty, not null, when there is no active session.
            var returnUrlFinal = "";
            if (hasActiveSession)
            {
                var userName = authResult.Principal?.GetUserName();
                bool hasActiveAccount = !string.IsNullOrEmpty(userName);
                if (hasActiveAccount)
                {
                    hasActiveAccount =
                        await UserManager.LoadUserByUserNameAsync(userName, cancellationToken);
                }
                if (hasActiveAccount)
                {
                    // The return URL goes into Items under RETURN_URL, so GetReturnUrlAsync and
                    // any override read it the same way as from a login model.
                    var loginConditionParams = new LoginConditionParamsModelBase
                    {
                        Items = new Dictionary<string, string> { { LoginModelExtensions.RETURN_URL, returnUrl } }
                    };

                    returnUrlFinal = await GetReturnUrlAsync(loginConditionParams, cancellationToken);
                }
                else
                {
                    hasActiveSession = false;
                }
            }
            return (hasActiveSession, returnUrlFinal);
        }
    }
}
