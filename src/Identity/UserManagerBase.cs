/*
 * Holds the currently loaded user and wraps user operations around it. A Load method sets
 * CurrentUser through an abstract or virtual lookup. The public operations for login attempts,
 * password expiry, claims and setting the password first call ThrowIfUserNotLoaded, so a load must
 * have succeeded before them. Each then logs and delegates to an Inner method or hook that a
 * derived class supplies or overrides. The base defaults do nothing, return no password date,
 * accept every password policy and compute expiry from TimeProvider.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Identity;

/// <summary>
/// Базовый класс UserManager (без БД)
/// </summary>
public abstract class UserManagerBase<TUser, TUserId> : IUserManager<TUser, TUserId>
{
    /// <summary>
    /// Логгер.
    /// </summary>
    protected ILogger Logger;

    /// <inheritdoc cref="IUserManager{TUser, TUserId}.CurrentUser"/>
    public TUser? CurrentUser { get; protected set; }

    /// <inheritdoc cref="IUserManager{TUser, TUserId}.CheckPasswordAsync(string, CancellationToken)"/>
    public abstract Task<CheckPasswordResult> CheckPasswordAsync(string password, CancellationToken cancellationToken = default);

    /// <inheritdoc cref="IUserManager{TUser, TUserId}.GetUserId"/>
    public abstract TUserId GetUserId();

    /// <inheritdoc cref="IUserManager{TUser, TUserId}.GetUserName"/>
    public abstract string GetUserName();

    /// <summary>
    /// Устанавливает новый пароль для пользователя.
    /// </summary>
    /// <param name="password">Пароль.</param>
    /// <param name="cancellationToken"></param>
    protected abstract Task SetPasswordInnerAsync(string password, CancellationToken cancellationToken = default);

    /// <summary>
    /// Получает пользователя, используя его логин.
    /// </summary>
    /// <param name="userName">Логин пользователя.</param>
    /// <param name="cancellationToken"></param>
    protected abstract Task<TUser?> GetUserByUserNameAsync(string userName, CancellationToken cancellationToken = default);

    /// <summary>
    /// The clock argument is ignored, and construction continues through TimeProvider.System.
    /// </summary>
    [Obsolete("Используйте конструктор без передачи ISystemClock")]

    public UserManagerBase(ISystemClock clock, ILogger<UserManagerBase<TUser, TUserId>> logger) : this(logger)
    {
    }
    [Obsolete("Используйте конструктор с передачей dependencies.")]
    public UserManagerBase(ILogger<UserManagerBase<TUser, TUserId>> logger) : this(TimeProvider.System, logger)
    {
    }

    /// <summary>
    /// Last step of the logger-based chain, which stores the given logger directly instead of
    /// creating one from a factory.
    /// </summary>
    [Obsolete("Используйте конструктор с передачей dependencies.")]
    public UserManagerBase(TimeProvider timeProvider, ILogger<UserManagerBase<TUser, TUserId>> logger)
    {
        Logger = logger;
        TimeProvider = timeProvider;
    }
    /// <summary>
    /// Конструктор
    /// </summary>
    public UserManagerBase(UserManagerDependencies deps) : this(TimeProvider.System, deps)
    {

    }

    /// <summary>
    /// Конструктор
    /// </summary>
    public UserManagerBase(TimeProvider timeProvider, UserManagerDependencies deps) : this(timeProvider, deps, true)
    {
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    protected UserManagerBase(TimeProvider timeProvider, UserManagerDependencies deps, bool createLogger)
    {
        TimeProvider = timeProvider;
        // When createLogger is false, Logger stays unassigned here and the deriving constructor
        // must set it, because ThrowIfUserNotLoaded and the public operations log through it.
        if (createLogger)
        {
            // The logger category is this base type; passing false lets a derived class use its
            // own category.
            Logger = deps.LoggerFactory.CreateLogger<UserManagerBase<TUser, TUserId>>();
        }
    }

    /// <summary>
    /// Clock for the base password expiry check; constructors without a TimeProvider use
    /// TimeProvider.System.
    /// </summary>
    protected TimeProvider TimeProvider { get; }

    /// <summary>
    /// Возвращает дату смены пароля пользователя.
    /// </summary>
    /// <param name="cancellationToken"></param>
    protected virtual Task<DateTime?> GetPasswordDateAsync(CancellationToken cancellationToken = default)
    {
        // With no date, the expiry check reports Valid.
        return Task.FromResult<DateTime?>(null);
    }

    /// <summary>
    /// The base hook does nothing; the public wrapper has already confirmed that a user is loaded.
    /// </summary>
    protected virtual Task IncreaseLoginAttemptsAndBlockInnerAsync(CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    protected virtual Task ResetLoginAttemptsInnerAsync(CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    protected virtual async Task<CheckPasswordExpiredResult> CheckPasswordExpiredInnerAsync(CancellationToken cancellationToken = default)
    {
        var passwordDate = await GetPasswordDateAsync(cancellationToken);
        // Returns Valid when there is no password date or the date is still in the future, otherwise
        // Invalid. The date is treated as the moment the password stops being valid; GetUtcNow keeps
        // the comparison in UTC.
        return passwordDate == null || passwordDate.Value > TimeProvider.GetUtcNow().UtcDateTime ? CheckPasswordExpiredResult.Valid : CheckPasswordExpiredResult.Invalid;
    }

    /// <summary>
    /// Unless this is overridden, LoadUserByExternalIdAsync throws instead of returning false.
    /// </summary>
    protected virtual Task<TUser?> GetUserByExternalIdAsync(string externalId, string externalProvider, CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException();
    }

    public virtual Task<CheckPasswordPolicyResult> CheckPasswordPolicyAsync(string newPassword, string? oldPassword, CancellationToken cancellationToken = default)
    {
        // Every new password is accepted unless this is overridden, and the old password may be
        // null.
        return Task.FromResult(CheckPasswordPolicyResult.Success());
    }

    public void ThrowIfUserNotLoaded()
    {
        Logger.LogDebug("Проверка, что пользователь загружен");
        // Only CurrentUser is tested, so a load that returned null, or no load at all, leads to an
        // InvalidOperationException without a message.
        if (CurrentUser == null)
        {
            throw new InvalidOperationException();
        }
        // GetUserName runs only after the null check, so implementations may rely on CurrentUser
        // being set.
        Logger.LogDebug("Пользователь '{userName}' загружен", GetUserName());
    }

    public async Task IncreaseLoginAttemptsAndBlockAsync(CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Увеличение числа попыток входа");
        ThrowIfUserNotLoaded();
        await IncreaseLoginAttemptsAndBlockInnerAsync(cancellationToken);
    }

    public async Task ResetLoginAttemptsAsync(CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Сброс числа попыток входа");

        ThrowIfUserNotLoaded();
        await ResetLoginAttemptsInnerAsync(cancellationToken);
    }

    public async Task<CheckPasswordExpiredResult> CheckPasswordExpiredAsync(CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Проверка срока действия пароля");

        ThrowIfUserNotLoaded();
        return await CheckPasswordExpiredInnerAsync(cancellationToken);
    }

    public async Task<bool> LoadUserByUserNameAsync(string userName, CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Загрузка пользователя по логину: '{userName}'", userName);
        // CurrentUser is overwritten even when the lookup fails, so a failed load clears any user
        // loaded earlier.
        CurrentUser = await GetUserByUserNameAsync(userName, cancellationToken);
        Logger.LogInformation("Пользователь '{userName}' {found}", userName, CurrentUser == null ? "не найден" : "найден");
        return CurrentUser != null;
    }

    public async Task<bool> LoadUserByExternalIdAsync(string externalId, string externalProvider, CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Загрузка пользователя ID внешней системы: '{externalId}'; Провайдер: '{externalProvider}'", externalId, externalProvider);
        // The same replacement rule applies as for the user name load.
        CurrentUser = await GetUserByExternalIdAsync(externalId, externalProvider, cancellationToken);
        Logger.LogInformation("Пользователь '{externalId}' {found}", externalId, CurrentUser == null ? "не найден" : "найден");
        return CurrentUser != null;
    }

    protected virtual Task<ICollection<Claim>> AdditionalUserClaimsAsync(CancellationToken cancellationToken = default)
    {
        // Returns a fresh empty list, so by default UserClaimsAsync yields just the name and id
        // claims.
        return Task.FromResult<ICollection<Claim>>(new List<Claim>());
    }

    public virtual async Task<ICollection<Claim>> UserClaimsAsync(CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Загрузка утверждений пользователя");

        ThrowIfUserNotLoaded();
        Logger.LogDebug("[\"{name}\"]: '{userName}'; [\"{nameIdentifier}\"]: '{userId}'", ClaimTypes.Name, GetUserName(), ClaimTypes.NameIdentifier, GetUserId());

        // NameIdentifier holds the user id's ToString text, and the null-forgiving operators
        // assume both the id and its text are non-null.
        var claims = new List<Claim> { new(ClaimTypes.Name, GetUserName()), new(ClaimTypes.NameIdentifier, GetUserId()!.ToString()!) };
        // Union keeps the two base claims first, followed by any additional claims not equal to
        // one already taken, and the result is copied into a new list.
        return claims.Union(await AdditionalUserClaimsAsync(cancellationToken)).ToList();
    }

    public async Task SetPasswordAsync(string password, CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Установка нового пароля");

        ThrowIfUserNotLoaded();
        await SetPasswordInnerAsync(password, cancellationToken);
    }
}
