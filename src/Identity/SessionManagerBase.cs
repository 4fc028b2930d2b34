namespace Briraria.Platform.Identity;

using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;

/// <summary>
/// Базовая реализация менеджера сессий. Должен быть встраиваемым в DI.
/// </summary>
/// <typeparam name="TSession">Тип параметров сессии</typeparam>
/// <typeparam name="TSessionId">Идентификатор сессии</typeparam>
public abstract class SessionManagerBase<TSession, TSessionId> : ISessionManager<TSession, TSessionId>, ISessionManagerBase
{
    /// <summary>
    /// Subclasses can log through this; it is set only in the constructor.
    /// </summary>
    protected ILogger Logger;

    /// <summary>
    /// Получить сессию по идентификатору
    /// </summary>
    public abstract Task<TSession> GetSessionAsync(TSessionId sessionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Получить сессию по SID
    /// </summary>
    public abstract Task<TSession> GetSessionBySidAsync(string sid, CancellationToken cancellationToken = default);

    /// <summary>
    /// Создание сессии
    /// </summary>
    public abstract Task<SessionCreateResult> CreateSessionAsync(ClaimsPrincipal principal, CancellationToken cancellationToken = default);

    /// <summary>
    /// Удалить сессию
    /// </summary>
    public abstract Task RemoveSessionAsync(TSession session, CancellationToken cancellationToken = default);

    /// <summary>
    /// Обновить активность сессии
    /// </summary>
    public abstract Task UpdateSessionActivityAsync(TSession session, ClaimsPrincipal principal, CancellationToken cancellationToken = default);

    /// <summary>
    /// Получить валидную сессию
    /// </summary>
    public abstract Task<TSession?> GetValidSessionAsync(TSessionId sessionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Получить ключ по который можно получить идентификатор сессии
    /// </summary>
    public static string GetSessionIdKey(TSessionId sessionId)
    {
        // For example, session id 42 gives "Briraria.SessionCookieAuthentication.42".
        return $"Briraria.SessionCookieAuthentication.{sessionId}";
    }

    /// <summary>
    /// Expiry checks take the current time from here, so tests can supply a fixed clock.
    /// </summary>
    protected TimeProvider TimeProvider { get; }

    /// <param name="clock">Сервис работы с датами и временем</param>
    /// <param name="logger">Логгер</param>
    [Obsolete("Используйте конструктор без передачи ISystemClock")]
    public SessionManagerBase(ISystemClock clock, ILogger<SessionManagerBase<TSession, TSessionId>> logger)
        : this(logger)
    {
    }

    /// <param name="logger">Логгер</param>
    public SessionManagerBase(ILogger<SessionManagerBase<TSession, TSessionId>> logger)
        : this(TimeProvider.System, logger)
    {
    }

    /// <param name="timeProvider">Провайдер времени</param>
    /// <param name="logger">Логгер</param>
    public SessionManagerBase(TimeProvider timeProvider, ILogger<SessionManagerBase<TSession, TSessionId>> logger)
    {
        Logger = logger;
        TimeProvider = timeProvider;
    }

    /// <summary>
    /// Получить доступное время работы сессии
    /// </summary>
    protected virtual Task<DateTime?> GetExpirationTimeAsync(TSession session, CancellationToken cancellationToken = default)
    {
        // By default there is no expiry time, so IsSessionExpiredAsync returns false.
        return Task.FromResult<DateTime?>(default);
    }

    /// <summary>
    /// Проверить, не истекло ли время работы сессии
    /// </summary>
    /// <returns>True если истекло</returns>
    public virtual async Task<bool> IsSessionExpiredAsync(TSession session, CancellationToken cancellationToken = default)
    {
        var exTime = await GetExpirationTimeAsync(session, cancellationToken);
        // A null expiry means the session never expires; an expiry equal to the current time does
        // not count as expired yet.
        return exTime != null && exTime.Value < TimeProvider.GetUtcNow().UtcDateTime;
    }

    /// <summary>
    /// Получить клаймы по sid
    /// </summary>
    /// <param name="sid">Идентификатор сессии</param>
    /// <param name="cancellationToken">Токен отмены</param>
    public virtual Task<IEnumerable<Claim>> GetClaimsAsync(string sid, CancellationToken cancellationToken = default)
    {
        // The ticket store needs this and GetSidBySessionIdAsync to be overridden, or it throws.
        throw new NotImplementedException("Для работы TicketStore, необходимо реализовать GetClaimsAsync");
    }

    /// <summary>
    /// Метод для получения идентификатора сессии (sid) по идентификатору сессии (sessionId)
    /// </summary>
    /// <param name="sessionId">идентификатор сессии (может поступать из cookies)</param>
    /// <param name="cancellationToken">токен отмены</param>
    public virtual Task<string> GetSidBySessionIdAsync(string sessionId, CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException("Для работы TicketStore, необходимо реализовать GetSidBySessionIdAsync");
    }

    /// <summary>
    /// Удаление сессии по sid
    /// </summary>
    /// <param name="sid">идентификатор сессии</param>
    /// <param name="cancellationToken">токен отмены</param>
    public async Task RemoveSessionBySidAsync(string sid, CancellationToken cancellationToken = default)
    {
        var session = await GetSessionBySidAsync(sid, cancellationToken);
        // An unknown sid does nothing and does not throw.
        if (session != null)
        {
            await RemoveSessionAsync(session, cancellationToken);
        }
    }

    /// <summary>
    /// Обновить активность сессии по sid
    /// </summary>
    /// <param name="sid">идентификатор сессии</param>
    /// <param name="principal">Пользователь с клаймами</param>
    /// <param name="cancellationToken">токен отмены</param>
    public async Task UpdateSessionActivityBySidAsync(string sid, ClaimsPrincipal principal, CancellationToken cancellationToken = default)
    {
        var session = await GetSessionBySidAsync(sid, cancellationToken);
        // An unknown sid does nothing.
        if (session != null)
        {
            await UpdateSessionActivityAsync(session, principal, cancellationToken);
        }
    }
}
