// Stand-in for the platform package Briraria.Platform.AppCache, which cannot be had here: a cached
// result that is computed again on the first request after it grows older than RefreshInterval.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.AppCache;

/// <summary>
/// A service whose result is cached and refreshed by itself.
/// </summary>
public interface IAutoRefreshCachingService
{
}

/// <summary>
/// Services that every auto-refreshing cache needs.
/// </summary>
public class BaseAutoRefreshCachingServiceDependencies(IServiceProvider serviceProvider, ILoggerFactory loggerFactory)
{
    public IServiceProvider ServiceProvider { get; } = serviceProvider;

    public ILoggerFactory LoggerFactory { get; } = loggerFactory;
}

/// <summary>
/// Caches the result of <see cref="GetFuncAsync"/>, called with the registered <typeparamref name="TOptions"/>.
/// </summary>
public abstract class BaseAutoRefreshCachingService<TOptions, TResult> : IAutoRefreshCachingService
    where TOptions : notnull
{
    private readonly SemaphoreSlim _lock = new(1, 1);
    private readonly IServiceProvider _serviceProvider;
    private DateTimeOffset? _refreshedAt;
    private TResult? _lastResult;

    protected BaseAutoRefreshCachingService(BaseAutoRefreshCachingServiceDependencies deps)
    {
        _serviceProvider = deps.ServiceProvider;
        Logger = deps.LoggerFactory.CreateLogger(GetType());
    }

    protected ILogger Logger { get; }

    public abstract TimeSpan RefreshInterval { get; }

    protected abstract Task<TResult?> GetFuncAsync(TOptions options, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the cached result, computing it first when there is none or it is older than <see cref="RefreshInterval"/>.
    /// </summary>
    public async Task<TResult?> GetLastResultAsync(CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            var now = TimeProvider.System.GetUtcNow();
            if (_refreshedAt == null || now - _refreshedAt.Value >= RefreshInterval)
            {
                _lastResult = await GetFuncAsync(_serviceProvider.GetRequiredService<TOptions>(), cancellationToken);
                _refreshedAt = now;
            }
            return _lastResult;
        }
        finally
        {
            _lock.Release();
        }
    }
}
