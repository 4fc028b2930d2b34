using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Identity.Utils;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Settings.Identity;

namespace Briraria.Platform.Identity;

/// <summary>
/// Базовый класс UserManager для БД
/// </summary>
public abstract class UserManagerBaseDb<TUser, TUserId> : UserManagerBase<TUser, TUserId>
{
    protected IDbDateTime DbDateTime;
    protected IMiddlewareContextFactory MiddlewareContextFactory;
    protected IServiceProvider ServiceProvider;
    protected IAppSettingsService AppSettingsService;
    /// <summary>
    /// DbContext
    /// </summary>
    protected abstract DbContext DbContext { get; }

    [Obsolete("Используйте конструктор без передачи ISystemClock")]
    public UserManagerBaseDb(ISystemClock clock, ILogger<UserManagerBaseDb<TUser, TUserId>> logger, IDbDateTime dbDateTime) : this(logger, dbDateTime)
    { }

    [Obsolete("Используйте конструктор с передачей dependencies.")]
    public UserManagerBaseDb(ILogger<UserManagerBaseDb<TUser, TUserId>> logger, IDbDateTime dbDateTime) : this(TimeProvider.System, logger, dbDateTime)
    {

    }
    [Obsolete("Используйте конструктор с передачей dependencies.")]
    public UserManagerBaseDb(TimeProvider timeProvider, ILogger<UserManagerBaseDb<TUser, TUserId>> logger, IDbDateTime dbDateTime) : base(timeProvider, logger)
    {
        DbDateTime = dbDateTime;
    }

    /// <summary>
    /// The base is told not to create a logger because a logger with this class's category is
    /// created below.
    /// </summary>
    public UserManagerBaseDb(TimeProvider timeProvider, UserManagerDbDependencies dbDeps) : base(timeProvider, dbDeps.Dependencies, false)
    {
        DbDateTime = dbDeps.DbDateTime;
        MiddlewareContextFactory = dbDeps.MiddlewareContextFactory;
        ServiceProvider = dbDeps.ServiceProvider;
        AppSettingsService = dbDeps.AppSettingsService;
        Logger = dbDeps.Dependencies.LoggerFactory.CreateLogger<UserManagerBaseDb<TUser, TUserId>>();
    }

    public UserManagerBaseDb(UserManagerDbDependencies dbDeps) : this(TimeProvider.System, dbDeps)
    {

    }

    /// <summary>
    /// Признак использования стандартной логики проверки попыток.
    /// Получение параметров и хранение попыток входа должны быть реализованы в методах <see cref="LoginAttempts"/> и <see cref="IsBlocked"/>
    /// </summary>
    protected virtual bool UseDefaultLoginAttemptsLogic => false;

    /// <summary>
    /// Количество неудачных попыток входа
    /// </summary>
    protected virtual long LoginAttempts { get => 0; set { } }

    /// <summary>
    /// Признак блокирования пользователя
    /// </summary>
    /// <remarks>Метод <see cref="UserManagerBase{TUser, TUserId}.IncreaseLoginAttemptsAndBlockAsync(CancellationToken)"/> проводит проверку попыток входа</remarks>
    protected virtual bool IsBlocked { get => false; set { } }

    /// <inheritdoc />
    protected override async Task IncreaseLoginAttemptsAndBlockInnerAsync(CancellationToken cancellationToken = default)
    {

        // With the default logic off, failed attempts are neither counted nor saved here.
        if (!UseDefaultLoginAttemptsLogic)
        {
            return;
        }

        await IncreaseLoginAttemptsAndBlockInnerPreAsync(cancellationToken);

        // Settings are read on each failed attempt, so a changed limit applies immediately.
        var systemIdentityCfg = await AppSettingsService.GetAsync<SystemIdentityCfg>("Default", cancellationToken); 
        
        var maxFailedAccessAttempts = systemIdentityCfg.MaxFailedAccessAttempts;

        // An out-of-range stored value falls back to the default of 15 rather than failing the
        // login.
        if (maxFailedAccessAttempts < 1 || maxFailedAccessAttempts > 15)
        {
            maxFailedAccessAttempts = SystemIdentityCfg.DefaultMaxFailedAccessAttempts;
        }

        // The counter is incremented before the comparison. With a limit of 3, the third failure
        // sets IsBlocked.
        if (++LoginAttempts >= maxFailedAccessAttempts)
        {
            IsBlocked = true;
        }

        // The increment and block flag are only written to the database by this call.
        await IncreaseLoginAttemptsAndBlockInnerPostAsync(cancellationToken);
    }

    /// <inheritdoc />
    protected override async Task<CheckPasswordExpiredResult> CheckPasswordExpiredInnerAsync(CancellationToken cancellationToken = default)
    {
        var passwordDate = await GetPasswordDateAsync(cancellationToken);
        var now = await DbDateTime.UtcNowAsync(cancellationToken);
        // Uses database time so expiry agrees with other database-side checks; otherwise it is the
        // same Valid/Invalid rule as the base.
        return passwordDate == null || passwordDate.Value > now ? CheckPasswordExpiredResult.Valid : CheckPasswordExpiredResult.Invalid;
    }

    /// <summary>
    /// Возвращает хэш пароля, если пароль хранится в БД.
    /// </summary>
    protected virtual string? GetPwdHash()
    {
        return null;
    }

    /// <summary>
    /// Возвращает логин поставщика общих сведений - реальное имя в СУБД. Если права пользователя выданы
    /// напрямую (логин пользователя = реальному логину в СУБД), то возвращает null.
    /// </summary>
    protected virtual string? GetRealDbLogin()
    {
        return null;
    }

    /// <summary>
    /// Определяет, совпадает ли указанный пароль с хэшем пароля пользователя.
    /// </summary>
    /// <param name="pwdHash">Хэш пароля.</param>
    /// <param name="password">Пароль</param>
    protected virtual bool VerifyHashedPassword(string pwdHash, string password)
    {
        return PasswordHashHelper.ConfirmPassword(pwdHash, password);
    }

    /// <summary>
    /// Проверяет возможность подключения к указанной БД с заданным логином
    /// </summary>
    /// <param name="login">Логин</param>
    /// <param name="password">Пароль</param>
    /// <param name="cancellationToken"></param>
    protected virtual async Task<bool> CanConnectAsync(string login, string password, CancellationToken cancellationToken = default)
    {
        return await DbConnectionChecker.CanConnectAsync(DbContext.Database.ProviderName, DbContext.Database.GetDbConnection().ConnectionString, login, password, cancellationToken);
    }

    /// <summary>
    /// Проверяет пароль пользователя
    /// </summary>
    public override async Task<CheckPasswordResult> CheckPasswordAsync(string password, CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Проверка пароля");

        ThrowIfUserNotLoaded();

        var realDbLogin = GetRealDbLogin();
        var pwdHash = GetPwdHash();

        // The database-login check takes precedence: when a real database login exists, the stored
        // hash is never consulted.
        if (!string.IsNullOrWhiteSpace(realDbLogin))
        {
            // пользователь db
            Logger.LogDebug("Проверка пользователя БД");

            var canConnect = await CanConnectAsync(realDbLogin, password, cancellationToken);

            return canConnect ? CheckPasswordResult.Valid : CheckPasswordResult.Invalid;
        }

        if (!string.IsNullOrWhiteSpace(pwdHash))
        {
            // пользователь web
            Logger.LogDebug("Проверка пользователя web");

            return VerifyHashedPassword(pwdHash, password) ? CheckPasswordResult.Valid : CheckPasswordResult.Invalid;
        }

        // A user with neither a database login nor a hash has no password to check.
        return CheckPasswordResult.NoPassword;
    }

    /// <summary>
    /// Вызывается перед сохранением изменений блокировки в БД.
    /// По умолчанию помечает запись пользователя как измененную.
    /// </summary>
    protected virtual Task IncreaseLoginAttemptsAndBlockInnerPreAsync(CancellationToken cancellationToken = default)
    {
        // The whole user record is marked modified so the counter and block flag are saved even if
        // change tracking missed the property sets.
        DbContext.Entry(CurrentUser).State = EntityState.Modified;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Вызывается после сохранения изменений блокировки в БД.
    /// </summary>
    protected virtual async Task IncreaseLoginAttemptsAndBlockInnerPostAsync(CancellationToken cancellationToken = default)
    {
        // Contexts that do not implement IDbContext are not saved here, so the attempt changes
        // persist only if the caller saves them.
        if (DbContext is not IDbContext dbContext)
        {
            return;
        }
        // The mutation is attributed to the user who failed to log in.
        var mutationContext = await MiddlewareContextFactory.CreateMutationContextAsync(GetUserId()!.ToString()!, cancellationToken: cancellationToken);
        await dbContext.SaveChangesAsync(ServiceProvider, mutationContext);
    }
}
