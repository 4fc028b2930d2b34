/*
 * Bundles the services that UserManagerBaseDb reads in its dependency-based constructor, each set
 * once and exposed read-only.
 */
using System;
using Briraria.Platform.AppSettings;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Platform.Identity;

public class UserManagerDbDependencies 
{
    /// <summary>
    /// The base dependency set, which UserManagerBaseDb passes to UserManagerBase and whose
    /// LoggerFactory creates its logger.
    /// </summary>
    public UserManagerDependencies Dependencies { get; }
    /// <summary>
    /// Source of SystemIdentityCfg, read while counting failed login attempts to find the attempt
    /// limit.
    /// </summary>
    public IAppSettingsService AppSettingsService { get; }

    /// <summary>
    /// Сервис для Сontext
    /// </summary>
    public IMiddlewareContextFactory MiddlewareContextFactory { get; }
    
    /// <summary>
    /// ServiceProvider
    /// </summary>
    public IServiceProvider ServiceProvider { get; }
    
    /// <summary>
    /// Сервис получения даты/времени из базы данных
    /// </summary>
    public IDbDateTime DbDateTime { get; }
    
    /// <summary>
    /// Конструктор
    /// </summary>
    public UserManagerDbDependencies(
        UserManagerDependencies dependencies, 
        IMiddlewareContextFactory middlewareContextFactory, 
        IServiceProvider serviceProvider, 
        IDbDateTime dbDateTime,
        IAppSettingsService appSettingsService)
    {
        AppSettingsService = appSettingsService;
        Dependencies = dependencies;
        ServiceProvider = serviceProvider;
        MiddlewareContextFactory = middlewareContextFactory;
        DbDateTime = dbDateTime;
    }
}
