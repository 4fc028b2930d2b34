/*
 * Signs users in and out with a server-side session record behind each sign-in. Before a sign-in,
 * the base class builds the claims principal, the session manager stores it and returns a session
 * id, and that id is added as a claim before the base sign-in runs. Sign-out reads the id from the
 * current identity, signs out through the base class, and then removes the matching session.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

using Briraria.Platform.Identity.Localization;
using Briraria.Platform.Identity.Model;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Объект, определяющий основные абстрактные процедуры сервиса входа для учетной системы (работает с ClaimsPrincipal).
    /// </summary>
    public class BrirariaIdentityManagerSession<TUser, TUserId, TSession, TSessionId> : BrirariaIdentityManagerBase<TUser, TUserId>
    {
        /// <summary>
        /// Менеджер сессий специализированного типа.
        /// </summary>
        protected ISessionManager<TSession, TSessionId> SessionManager { get; }

        /// <summary>
        /// Конструктор с возможностью инициализации менеджера пользователей, доступа к <see cref="HttpContext"/>, менеджера сессий.
        /// </summary>
        [Obsolete("Используйте конструктор с передачей dependencies.")]
        public BrirariaIdentityManagerSession(
            IUserManager<TUser, TUserId> userManager,
            IHttpContextAccessor contextAccessor,
            ISessionManager<TSession, TSessionId> sessionManager) : base(userManager, contextAccessor)
        {
            SessionManager = sessionManager;
        }

        /// <summary>
        /// Конструктор с возможностью инициализации менеджера пользователей, зависимостями и менеджера сессий.
        /// </summary>
        public BrirariaIdentityManagerSession(
            IUserManager<TUser, TUserId> userManager,
            BrirariaIdentityManagerDependencies deps,
            ISessionManager<TSession, TSessionId> sessionManager) : base(userManager, deps)
        {
            SessionManager = sessionManager;
        }

        /// <summary>
        /// Builds the principal from the scheme and any extra claims, registers it as a new session
        /// and returns that session's id.
        /// </summary>
        private async Task<string> CreateSessionAsync(
            string scheme,
            ICollection<Claim>? additionalClaims = null,
            CancellationToken cancellationToken = default)
        {
            var principal = await base.CreateClaimsPrincipalAsync(scheme, additionalClaims, cancellationToken);
            var sessionCreateResult = await SessionManager.CreateSessionAsync(principal, cancellationToken);
            if (!sessionCreateResult.IsSuccess)
            {
                // A failed session creation throws here, so the base sign-in never runs and no
                // sign-in happens without a session.
                throw new InvalidOperationException(CommonErrors.CREATE_SESSION_FAIL);
            }
            // The id is taken as non-null once the result reports success.
            return sessionCreateResult.Sid!;
        }

        /// <summary>
        /// Выполняет попытку входа.
        /// </summary>
        protected override async Task RegularSignInAsync(
            string scheme,
            AuthenticationProperties properties,
            ICollection<Claim>? additionalClaims = null,
            CancellationToken cancellationToken = default)
        {
            // If the caller already supplied a session id claim, that session is reused and no
            // second session or duplicate claim is created.
            if (additionalClaims == null || !additionalClaims.Any(p => p.Type == BrirariaClaimTypes.BrirariaSessionId))
            {
                var sid = await CreateSessionAsync(scheme, additionalClaims, cancellationToken);
                // A null collection is replaced by a new list, while a supplied collection gets
                // the claim added in place, so the caller sees it afterwards.
                additionalClaims ??= new List<Claim>();
                additionalClaims.Add(new(BrirariaClaimTypes.BrirariaSessionId, sid));
            }

            await base.RegularSignInAsync(scheme, properties, additionalClaims, cancellationToken);
        }

        /// <summary>
        /// Выполняет попытку входа с последующим разворачиванием в настройки.
        /// </summary>
        protected override async Task<string?> RegularSignInAsync(string scheme, ILoginModel model,
            AuthenticationProperties? properties,
            ICollection<Claim>? additionalClaims = null, CancellationToken cancellationToken = default)
        {
            // Unlike the other overload, this one creates a new session on every call, whatever
            // claims were passed in.
            var sid = await CreateSessionAsync(scheme, additionalClaims, cancellationToken);
            additionalClaims ??= new List<Claim>();
            additionalClaims.Add(new(BrirariaClaimTypes.BrirariaSessionId, sid));
            return await base.RegularSignInAsync(scheme, model, properties, additionalClaims, cancellationToken);
        }

        /// <summary>
        /// Выполняет выход.
        /// </summary>
        public override async Task SignOutAsync(string scheme, CancellationToken cancellationToken = default)
        {
            // SingleOrDefault throws if more than one authenticated identity uses this scheme, or
            // if an identity holds several session id claims.
            var identity = Context.User.Identities.SingleOrDefault(i => i.AuthenticationType == scheme && i.IsAuthenticated);
            var sessionIdStr = identity?.Claims?.SingleOrDefault(p => p.Type == BrirariaClaimTypes.BrirariaSessionId)?.Value;
            // The session id is captured above, before the base sign-out runs.
            await base.SignOutAsync(scheme, cancellationToken);

            // With no session id claim or an empty value, only the base sign-out runs and no
            // session is looked up.
            if (!string.IsNullOrEmpty(sessionIdStr))
            {
                // The claim value is converted to TSessionId by the type's converter, so ids
                // without IConvertible support, such as Guid, are read as well.
                var sessionId = (TSessionId)TypeDescriptor.GetConverter(typeof(TSessionId)).ConvertFromInvariantString(sessionIdStr)!;
                var session = await SessionManager.GetSessionAsync(sessionId, cancellationToken);
                // A session that can no longer be found is skipped, so sign-out still completes.
                if (session != null)
                {
                    await SessionManager.RemoveSessionAsync(session, cancellationToken);
                }
            }
        }
    }
}
