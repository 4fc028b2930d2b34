/*
 * Keeps sessions as ExampleSession rows in ExampleDbContext and supplies the base class with
 * lookup, creation, activity update and removal. A session has two keys. The Guid Id is handed
 * back as the session id and added as a claim, while Sid is the random value the session cookie
 * holds; GetSidBySessionIdAsync maps the first to the second. Claims are written as JSON when the
 * session is created and read back by Sid. On creation and on each activity update, the expiration
 * is recomputed from database time and the session timeout setting.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using Briraria.Platform.AppSettings;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Settings.Identity;
using LazyCache;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Identity.Example;

public class ExampleSessionManager(
    ExampleDbContext db,
    ILogger<SessionManagerBaseDb<ExampleSession, Guid>> logger,
    IAppCache cache,
    IDbDateTime dbDateTime,
    IAppSettingsService appSettingsService)
    : SessionManagerBaseDb<ExampleSession, Guid>(logger, cache, dbDateTime)
{
    protected override DbContext DbContext => db;

    protected override Guid GetId(ExampleSession session) => session.Id;

    public override Task<ExampleSession> GetSessionAsync(Guid sessionId, CancellationToken cancellationToken = default)
    {
        // FirstOrDefaultAsync yields null for an unknown id, despite the non-nullable return type.
        return db.Sessions.FirstOrDefaultAsync(p => p.Id == sessionId, cancellationToken)!;
    }

    public override Task<ExampleSession> GetSessionBySidAsync(string sid, CancellationToken cancellationToken = default)
    {
        // Likewise yields null when no session has this Sid.
        return db.Sessions.FirstOrDefaultAsync(p => p.Sid == sid, cancellationToken)!;
    }

    public override async Task<SessionCreateResult> CreateSessionAsync(ClaimsPrincipal principal, CancellationToken cancellationToken = default)
    {
        // The time comes from the database server through IDbDateTime, not from the local clock.
        var now = await DbDateTime.UtcNowAsync(cancellationToken);
        // 32 random bytes become 64 hex characters of Sid. long.Parse throws when the
        // NameIdentifier claim is missing or not numeric. Each claim is stored as a [type, value]
        // pair, for example [["role","admin"]]; issuer and value type are dropped.
        var session = new ExampleSession
        {
            Sid = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
            UserId = long.Parse(principal.FindFirstValue(ClaimTypes.NameIdentifier)!),
            Claims = JsonSerializer.Serialize(principal.Claims.Select(p => new[] { p.Type, p.Value })),
            LastRequestTime = now,
            ExpirationTime = await GetNewExpirationTimeAsync(now, cancellationToken)
        };
        db.Sessions.Add(session);
        await db.SaveChangesAsync(cancellationToken);
        // The result carries the Guid Id, which EF Core fills in when the entity is added, not the
        // Sid.
        return SessionCreateResult.Success(session.Id.ToString());
    }

    /// <summary>
    /// The stored claims and the session id claim.
    /// </summary>
    public override async Task<IEnumerable<Claim>> GetClaimsAsync(string sid, CancellationToken cancellationToken = default)
    {
        // Not tracked: the session that is checked later in the request may be a cached instance.
        var session = await db.Sessions.AsNoTracking().FirstOrDefaultAsync(p => p.Sid == sid, cancellationToken);
        // An unknown Sid gives an empty claim list rather than an error.
        if (session == null)
        {
            return [];
        }
        // Each stored pair becomes a Claim again. The session id claim that follows holds the same
        // Id string that CreateSessionAsync returned.
        return JsonSerializer.Deserialize<string[][]>(session.Claims)!
            .Select(p => new Claim(p[0], p[1]))
            .Append(new Claim(BrirariaClaimTypes.BrirariaSessionId, session.Id.ToString()));
    }

    public override async Task<string> GetSidBySessionIdAsync(string sessionId, CancellationToken cancellationToken = default)
    {
        // Guid.Parse throws on text that is not a Guid. An unknown session gives a null Sid.
        return (await GetSessionAsync(Guid.Parse(sessionId), cancellationToken))?.Sid!;
    }

    protected override Task<DateTime?> GetExpirationTimeAsync(ExampleSession session, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(session.ExpirationTime);
    }

    protected override Task<DateTime?> GetLastRequestTimeAsync(ExampleSession session, CancellationToken cancellationToken = default)
    {
        // LastRequestTime is set on creation and on each update, so this value is not null for
        // stored sessions.
        return Task.FromResult<DateTime?>(session.LastRequestTime);
    }

    /// <summary>
    /// The expiry slides with activity: with a 30-minute timeout, a request at 12:00 moves
    /// ExpirationTime to 12:30.
    /// </summary>
    protected override async Task UpdateSessionActivityInnerAsync(ExampleSession session, ClaimsPrincipal principal, CancellationToken cancellationToken = default)
    {
        var now = await DbDateTime.UtcNowAsync(cancellationToken);
        session.LastRequestTime = now;
        session.ExpirationTime = await GetNewExpirationTimeAsync(now, cancellationToken);
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// A concurrency exception that IsSessionAlreadyRemovedException accepts is swallowed, so
    /// removing a session that is already gone does not fail. Any other concurrency exception still
    /// propagates.
    /// </summary>
    protected override async Task RemoveSessionInnerAsync(ExampleSession session, CancellationToken cancellationToken = default)
    {
        db.Sessions.Remove(session);
        try
        {
            await db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateConcurrencyException ex) when (IsSessionAlreadyRemovedException(ex))
        {
        }
    }

    private async Task<DateTime?> GetNewExpirationTimeAsync(DateTime now, CancellationToken cancellationToken)
    {
        // A missing setting or a missing timeout counts as 0. A timeout of 0 or less gives a null
        // expiration; 30 gives now plus 30 minutes.
        var timeout = (await appSettingsService.GetAsync<SessionCfg>(cancellationToken: cancellationToken))?.TimeoutInMinutes ?? 0;
        return timeout > 0 ? now.AddMinutes(timeout) : null;
    }
}
