using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Identity.Example;

/// <summary>
/// Users and their sessions.
/// </summary>
public class ExampleDbContext(DbContextOptions<ExampleDbContext> options) : DbContext(options), IDbContext
{
    public DbSet<ExampleUser> Users => Set<ExampleUser>();

    public DbSet<ExampleSession> Sessions => Set<ExampleSession>();

    public Task<int> SaveChangesAsync(IServiceProvider serviceProvider, MutationContext mutationContext)
    {
        return SaveChangesAsync();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ExampleUser>().HasIndex(p => p.Login).IsUnique();
        modelBuilder.Entity<ExampleSession>().HasIndex(p => p.Sid).IsUnique();
    }
}

public class ExampleUser
{
    public long Id { get; set; }

    public string Login { get; set; } = null!;

    public string? PasswordHash { get; set; }

    /// <summary>
    /// Database role whose password is the user's password.
    /// </summary>
    public string? DbLogin { get; set; }

    public string? ExternalId { get; set; }

    public string? ExternalProvider { get; set; }

    public long FailedAttempts { get; set; }

    public bool IsBlocked { get; set; }

    /// <summary>
    /// Moment from which the password has to be changed (UTC).
    /// </summary>
    public DateTime? PasswordDate { get; set; }
}

public class ExampleSession
{
    public Guid Id { get; set; }

    /// <summary>
    /// Random key that the session cookie holds.
    /// </summary>
    public string Sid { get; set; } = null!;

    public long UserId { get; set; }

    /// <summary>
    /// The user's claims as JSON pairs of type and value.
    /// </summary>
    public string Claims { get; set; } = null!;

    public DateTime LastRequestTime { get; set; }

    public DateTime? ExpirationTime { get; set; }
}
