#nullable enable

using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briraria.Platform.DbDateTime;

namespace Briraria.Platform.Identity;

/// <summary>
/// Базовый класс SessionManager для БД
/// </summary>
public abstract class SessionManagerBaseDb<TSession, TSessionId> : SessionManagerBase<TSession, TSessionId>
{
    protected IDbDateTime DbDateTime;

    protected IAppCache Cache;
    
    protected abstract DbContext DbContext { get; }

    protected abstract TSessionId GetId(TSession session);

    protected abstract Task RemoveSessionInnerAsync(TSession session, CancellationToken cancellationToken = default);
    
    protected abstract Task UpdateSessionActivityInnerAsync(TSession session, ClaimsPrincipal principal, CancellationToken cancellationToken = default);

    [Obsolete("Используйте конструктор без передачи ISystemClock")]
    public SessionManagerBaseDb(ISystemClock clock, ILogger<SessionManagerBaseDb<TSession, TSessionId>> logger, IAppCache cache, IDbDateTime dbDateTime) : this(logger, cache, dbDateTime)
    { }

    public SessionManagerBaseDb(ILogger<SessionManagerBaseDb<TSession, TSessionId>> logger, IAppCache cache, IDbDateTime dbDateTime) : this(TimeProvider.System, logger, cache, dbDateTime)
    { }

    /// <summary>
    /// Конструктор
    /// </summary>
    public SessionManagerBaseDb(TimeProvider timeProvider, ILogger<SessionManagerBaseDb<TSession, TSessionId>> logger, IAppCache cache, IDbDateTime dbDateTime) : base(timeProvider, logger)
    {
        DbDateTime = dbDateTime;
        Cache = cache;
    }
    /// <summary>
    /// Время жизни кэша.
    /// </summary>
    /// <remarks>
    /// При значении <see langword="60" /> сессия может стать невалидной не раньше чем через 60 секунд после ее инвалидации. В целях производительности см <see cref="CheckSessionExpirationInterval"/>
    /// </remarks>
    protected virtual TimeSpan CacheAbsoluteExpirationRelativeToNow => TimeSpan.FromSeconds(60);
    /// <summary>
    /// Интервал проверки валидности сессии
    /// </summary>
    /// <remarks>
    /// Для производительности интервалы не проверяются при каждом запросе, а только один раз с заданным интервалом.
    /// <para>Что бы уменьшить время инвалидации бд сессий, уменьшите время жизни <see cref="CacheAbsoluteExpirationRelativeToNow"/>. </para>
    /// <para>При значении <see langword="15" /> сессия может стать невалидной не раньше чем через 15 секунд после ее инвалидации. В целях производительности см <see cref="CacheAbsoluteExpirationRelativeToNow"/></para>
    /// <para>Внимание! 2 константы должны быть кратны</para>
    /// <para>Примерный порядок 0.1 - 30. В целях производительности задавать большие значения не рекомендуется</para>
    /// </remarks>
    protected virtual TimeSpan CheckSessionExpirationInterval => TimeSpan.FromSeconds(15);

    /// <inheritdoc />
    public override async Task<bool> IsSessionExpiredAsync(TSession session, CancellationToken cancellationToken = default)
    {
        // A session with no expiration time never expires; the comparison uses database time, not
        // the local clock, so app-server clock drift does not matter.
        var expTime = await GetExpirationTimeAsync(session, cancellationToken);
        var now = await DbDateTime.UtcNowAsync(cancellationToken);
        return expTime.HasValue && expTime.Value < now;
    }

    /// <inheritdoc />
    public override async Task<TSession?> GetValidSessionAsync(TSessionId sessionId, CancellationToken cancellationToken = default)
    {
        // The cached value is the session as loaded, including a null for an unknown id, so a
        // removed or missing session can still be served from the cache until the entry expires.
        var session = await Cache.GetOrAddAsync(GetSessionIdKey(sessionId), async entry =>
        {
            entry.AbsoluteExpirationRelativeToNow = CacheAbsoluteExpirationRelativeToNow;
            return await GetSessionAsync(sessionId, cancellationToken);
        });
        // Expiry is rechecked on every call even for a cached session, because the cache lifetime
        // and the session lifetime are independent.
        if (session != null && await IsSessionExpiredAsync(session, cancellationToken))
        {
            session = default;
        }
        return session;
    }

    /// <summary>
    /// Возвращает UTC дату последнего запроса. Так же должно обновляться дата в поле "Действие сессии до"
    /// </summary>
    protected virtual Task<DateTime?> GetLastRequestTimeAsync(TSession session, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<DateTime?>(null);
    }
    /// <inheritdoc />
    public override async Task UpdateSessionActivityAsync(TSession session, ClaimsPrincipal principal, CancellationToken cancellationToken = default)
    {
        var lastRequestTime = await GetLastRequestTimeAsync(session, cancellationToken);
        var now = await DbDateTime.UtcNowAsync(cancellationToken);

        // Activity is written at most once per CheckSessionExpirationInterval; with no known last
        // request time it is written every time. Example: last request 10:00:00, interval 15 s, so
        // nothing is written before 10:00:15.
        if (lastRequestTime == null || (lastRequestTime.Value.Add(CheckSessionExpirationInterval) < now))
        {
            var entry = DbContext.Entry(session);
            // Reloading refreshes the tracked entity from the database so the update is applied to
            // current values rather than to a stale copy.
            await entry.ReloadAsync(cancellationToken);
            // Skips the update when the reload found the row deleted and detached the entry.
            if (entry.State != EntityState.Detached)
            {
                await UpdateSessionActivityInnerAsync(session, principal, cancellationToken);
            }            
        }
    }

    /// <summary>
    /// Проверяет, что сессия уже удалена
    /// </summary>
    /// <remarks>
    /// Метод нужен, т.к. <see cref="RemoveSessionAsync"/> может вызываться одновременно для одной сессии. для проверки используется <see cref="DbUpdateConcurrencyException"/>
    /// </remarks>
    protected virtual bool IsSessionAlreadyRemovedException(DbUpdateConcurrencyException ex)
    {
        // Single throws unless exactly one entry failed, so this helper only fits saves that touch
        // one session row.
        var entry = ex.Entries.Single();
        // When the row no longer exists, Reload detaches the entry, and that state is what the
        // check below relies on.
        entry.Reload();
        if (entry.State == EntityState.Detached)
        {
            // для случая на удаление сессий.
            // если запись в бд уже удалена, а мы пытаемся ее удалить, получаем DbUpdateConcurrencyException вместо DbUpdateException
            return true;
        }
        return false;
    }
    
    /// <inheritdoc />
    public override async Task RemoveSessionAsync(TSession session, CancellationToken cancellationToken = default)
    {
        /// отсрочка, чтобы 
            /// 1) отсрочить выполнение сразу после начала выполнения рекуеста
            /// 2) сделать выполнение не после всех других запросов
            var random = new Random();
            // The random 100–1500 ms delay spreads concurrent removals of the same session apart.
            // Cancellation is not passed here, so a cancelled request still waits out the delay.
            await Task.Delay(random.Next(100, 1500));
            await RemoveSessionInnerAsync(session, cancellationToken);
    }
}
