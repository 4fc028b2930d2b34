// Stand-in for the platform package Briraria.Platform.Storage, which cannot be had here: the parts
// of its storage layer that the identity library calls.
using System.Data.Common;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Platform.Storage
{
    /// <summary>
    /// A database context that saves its changes as one mutation.
    /// </summary>
    public interface IDbContext
    {
        Task<int> SaveChangesAsync(IServiceProvider serviceProvider, MutationContext mutationContext);
    }
}

namespace Briraria.Platform.Storage.Middleware
{
    /// <summary>
    /// Who makes a change.
    /// </summary>
    public class MutationContext
    {
        public string? UserId { get; init; }
    }

    /// <summary>
    /// Creates the contexts of changes.
    /// </summary>
    public interface IMiddlewareContextFactory
    {
        Task<MutationContext> CreateMutationContextAsync(string userId, CancellationToken cancellationToken = default);
    }

    /// <inheritdoc />
    public class MiddlewareContextFactory : IMiddlewareContextFactory
    {
        public Task<MutationContext> CreateMutationContextAsync(string userId, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(new MutationContext { UserId = userId });
        }
    }
}

namespace Briraria.Platform.Storage.Extensions
{
    /// <summary>
    /// An entity that a mutation changes.
    /// </summary>
    public class PlatformEntityEntry<T>(T entity)
    {
        public T Entity { get; } = entity;
    }
}

namespace Briraria.Platform.Storage.Exceptions
{
    /// <summary>
    /// A rule of the application refused the change.
    /// </summary>
    public class BusinessLogicException(string message) : Exception(message)
    {
        public string? Code { get; private set; }

        public void SetCode(string code)
        {
            Code = code;
        }
    }

    /// <summary>
    /// The database refused the login.
    /// </summary>
    public class StorageAuthenticationException(string message, Exception innerException) : Exception(message, innerException)
    {
    }

    public static class StorageExceptionExtensions
    {
        /// <summary>
        /// Turns a database's refused login (SQLSTATE class 28) into <see cref="StorageAuthenticationException"/>;
        /// any other exception is returned as it is.
        /// </summary>
        public static Exception AsStorageException(this Exception exception)
        {
            return exception is DbException { SqlState: { } sqlState } && sqlState.StartsWith("28", StringComparison.Ordinal)
                ? new StorageAuthenticationException(exception.Message, exception)
                : exception;
        }
    }
}
