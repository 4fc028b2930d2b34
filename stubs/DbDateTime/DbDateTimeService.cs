// Stand-in for the platform package Briraria.Platform.DbDateTime, which cannot be had here: the
// current UTC time as the database tells it.
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.DbDateTime;

/// <summary>
/// Current time of the database server.
/// </summary>
public interface IDbDateTime
{
    Task<DateTime> UtcNowAsync(CancellationToken cancellationToken = default);
}

/// <inheritdoc />
public class DbDateTimeService(DbContext dbContext) : IDbDateTime
{
    public async Task<DateTime> UtcNowAsync(CancellationToken cancellationToken = default)
    {
        var now = await dbContext.Database.SqlQueryRaw<DateTime>("SELECT CURRENT_TIMESTAMP AS \"Value\"")
            .SingleAsync(cancellationToken);
        return now.ToUniversalTime();
    }
}
