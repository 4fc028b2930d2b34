// Stand-in for the platform package Briraria.Platform.AppSettings.Abstractions, which cannot be had
// here: a secret store that keeps the values in memory under new random keys.
using System.Collections.Concurrent;

namespace Briraria.Platform.AppSettings.Abstractions;

/// <summary>
/// Reference to a value kept in the secret store.
/// </summary>
public class Secret
{
    public string Key { get; init; } = null!;
}

/// <summary>
/// Keeps secret values apart from the settings that refer to them.
/// </summary>
public interface ISecretStore
{
    Task<string> GetValueAsync(Secret secret, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores a value and returns the key of the new secret.
    /// </summary>
    Task<string> SetValueAsync(string value, CancellationToken cancellationToken = default);
}

/// <inheritdoc />
public class MemorySecretStore : ISecretStore
{
    private readonly ConcurrentDictionary<string, string> _values = new();

    public Task<string> GetValueAsync(Secret secret, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(_values[secret.Key]);
    }

    public Task<string> SetValueAsync(string value, CancellationToken cancellationToken = default)
    {
        var key = Guid.NewGuid().ToString("N");
        _values[key] = value;
        return Task.FromResult(key);
    }
}
