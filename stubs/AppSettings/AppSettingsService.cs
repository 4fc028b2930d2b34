// Stand-in for the platform package Briraria.Platform.AppSettings, which cannot be had here.
// Settings are named instances of a settings type: read from the configuration section
// "AppSettings:{type name}:{instance name}", and saved in memory after the registered checkers pass.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.AppSettings;

/// <summary>
/// Reads and saves application settings.
/// </summary>
public interface IAppSettingsService
{
    /// <summary>
    /// Returns the instance <paramref name="name"/> of the settings type (the default one when no name is given), or null.
    /// </summary>
    Task<T?> GetAsync<T>(string? name = null, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Returns every stored instance of the settings type by its name.
    /// </summary>
    Task<Dictionary<string, T>> GetListAsync<T>(CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Saves an instance of a mapped settings type once every checker that can check it accepts its values.
    /// </summary>
    Task SaveAsync<T>(T value, string? name = null, CancellationToken cancellationToken = default) where T : class;
}

/// <summary>
/// Declares the settings types that a part of the application stores.
/// </summary>
public class AppSettingsTypeMappingServicePart(IEnumerable<Type> types)
{
    public IReadOnlyCollection<Type> Types { get; } = types.ToArray();
}

/// <summary>
/// One stored value of a settings instance.
/// </summary>
public interface IAppSettings
{
    string Property { get; }

    string? Value { get; }
}

/// <summary>
/// Checks the values of a settings instance before they are saved; throws to refuse them.
/// </summary>
public interface IAppSettingsChecker
{
    bool CanCheck(Type type, MutationContext context);

    Task CheckAsync(Type type, List<PlatformEntityEntry<IAppSettings>> appSettings, MutationContext context);
}

/// <inheritdoc />
public class AppSettingsService(
    IConfiguration configuration,
    IServiceProvider serviceProvider,
    IEnumerable<AppSettingsTypeMappingServicePart> typeMappings) : IAppSettingsService
{
    public const string DefaultName = "Default";

    private readonly ConcurrentDictionary<(Type Type, string Name), object> _saved = new();

    public Task<T?> GetAsync<T>(string? name = null, CancellationToken cancellationToken = default) where T : class
    {
        name ??= DefaultName;
        var value = _saved.TryGetValue((typeof(T), name), out var saved)
            ? (T)saved
            : GetSection<T>().GetSection(name).Get<T>();
        return Task.FromResult(value);
    }

    public async Task<Dictionary<string, T>> GetListAsync<T>(CancellationToken cancellationToken = default) where T : class
    {
        var names = GetSection<T>().GetChildren().Select(p => p.Key)
            .Union(_saved.Keys.Where(p => p.Type == typeof(T)).Select(p => p.Name));
        var result = new Dictionary<string, T>();
        foreach (var name in names)
        {
            var value = await GetAsync<T>(name, cancellationToken);
            if (value != null)
            {
                result[name] = value;
            }
        }
        return result;
    }

    public async Task SaveAsync<T>(T value, string? name = null, CancellationToken cancellationToken = default) where T : class
    {
        var type = typeof(T);
        if (!typeMappings.Any(p => p.Types.Contains(type)))
        {
            throw new InvalidOperationException($"Settings type {type.Name} is not mapped.");
        }

        var context = new MutationContext();
        var entries = type.GetProperties()
            .Select(p => new PlatformEntityEntry<IAppSettings>(new AppSetting(p.Name, ToText(p.GetValue(value)))))
            .ToList();
        using (var scope = serviceProvider.CreateScope())
        {
            foreach (var checker in scope.ServiceProvider.GetServices<IAppSettingsChecker>().Where(p => p.CanCheck(type, context)))
            {
                await checker.CheckAsync(type, entries, context);
            }
        }
        _saved[(type, name ?? DefaultName)] = value;
    }

    private IConfigurationSection GetSection<T>() => configuration.GetSection("AppSettings").GetSection(typeof(T).Name);

    private static string? ToText(object? value) => value switch
    {
        null => null,
        IConvertible convertible => convertible.ToString(CultureInfo.InvariantCulture),
        _ => JsonSerializer.Serialize(value)
    };

    private sealed record AppSetting(string Property, string? Value) : IAppSettings;
}
