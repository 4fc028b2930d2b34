using System.DirectoryServices;
using System.Text;
using System.Threading;
using Briraria.Platform.AppCache;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Identity.OS;

internal sealed class OSIdentityChecker : IOSIdentityChecker
{
    /// <summary>
    /// This policy is static and shared by all entries: an entry stays cached as long as it is read
    /// at least once every 8 hours.
    /// </summary>
    private static readonly MemoryCacheEntryOptions _cachePolicy = new() { SlidingExpiration = TimeSpan.FromHours(8) };
    private readonly DomainNetBiosToDnsNameCachingService _netBiosToDnsCachingService;
    private readonly IAppCache _lazyCache;
    private readonly ILogger _logger;

    private string? GetUserPrincipalNameBySAMAccountName(string samAccountName, string dnsName)
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }
        _logger.LogDebug("Проверка пользователя {samAccountName} в домене {dnsName}", samAccountName, dnsName);

        using var de = new DirectoryEntry("LDAP://" + dnsName);
        // The account name is escaped so that characters such as '*' or ')' match literally
        // instead of changing the filter.
        using var searcher = new DirectorySearcher(de) { Filter = "(&(objectClass=user)(SAMAccountName=" + EscapeLdapFilterValue(samAccountName) + "))" };
        var searchResult = searcher.FindOne();
        
        if (searchResult != null)
        {
            _logger.LogInformation("Пользователь {samAccountName} в домене {dnsName} найден", samAccountName, dnsName);
            var upn = searchResult.GetDirectoryEntry().Properties["userPrincipalName"];
            
            if (!string.IsNullOrWhiteSpace(upn?.Value?.ToString()))
            {
                return upn.Value.ToString();
            }
            else
            {
                    return samAccountName + "@" + dnsName;
            }
        }
        else
        {
            _logger.LogInformation("Пользователь {samAccountName} в домене {dnsName} не найден", samAccountName, dnsName);

            return null;
        }
    }
    
    /// <summary>
    /// Looks for the user by UPN first and then by sAMAccountName, and either match counts as
    /// existing, so an account whose stored UPN differs but whose account name matches is still
    /// accepted.
    /// </summary>
    private bool IsUserPrincipalNameExists(string userPrincipalName, string samAccountName, string dnsName)
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        _logger.LogDebug("Проверка пользователя {userPrincipalName} в домене {dnsName}", userPrincipalName, dnsName);
        
        using var de = new DirectoryEntry("LDAP://" + dnsName);
        using var searcher = new DirectorySearcher(de) { Filter = "(&(objectClass=user)(userPrincipalName=" + EscapeLdapFilterValue(userPrincipalName) + "))" };
        var result = searcher.FindOne();
        if (result != null)
        {
            _logger.LogInformation("Пользователь {userPrincipalName} в домене {dnsName} найден", userPrincipalName, dnsName);
            return true;
        }
        
        using var searcherSamName = new DirectorySearcher(de) { Filter = "(&(objectClass=user)(SAMAccountName=" + EscapeLdapFilterValue(samAccountName) + "))" };
        var resultSamName = searcherSamName.FindOne();
        if (resultSamName != null)
        {
            _logger.LogInformation("Пользователь {userPrincipalName} в домене {dnsName} найден", userPrincipalName, dnsName);
            return true;
        }

        _logger.LogInformation("Пользователь {userPrincipalName} в домене {dnsName} не найден", userPrincipalName, dnsName);
        return false;
    }

    /// <summary>
    /// Escapes the five characters that are special in LDAP filter values as a backslash plus two
    /// hex digits: 'a*(b)' becomes 'a\2a\28b\29'. Null or empty input gives an empty string.
    /// </summary>
    private static string EscapeLdapFilterValue(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        var builder = new StringBuilder(value.Length);
        foreach (var c in value)
        {
            switch (c)
            {
                case '\\':
                    builder.Append("\\5c");
                    break;
                case '*':
                    builder.Append("\\2a");
                    break;
                case '(':
                    builder.Append("\\28");
                    break;
                case ')':
                    builder.Append("\\29");
                    break;
                case '\0':
                    builder.Append("\\00");
                    break;
                default:
                    builder.Append(c);
                    break;
            }
        }

        return builder.ToString();
    }

    private static string? GetNtAccountNamePrefix(string ntAccountName)
    {
        var slash = ntAccountName.IndexOf('\\');
        if (slash == -1)
        {
            return null;
        }

        return ntAccountName[..slash];
    }

    private static string? GetUserPrincipalNameSuffix(string userPrincipalName)
    {
        var atIndex = userPrincipalName.IndexOf('@');
        if (atIndex == -1)
        {
            return null;
        }

        return userPrincipalName[(atIndex + 1)..];
    }

    private static string? GetSamAccountNameFromUserPrincipalName(string userPrincipalName)
    {
        var atIndex = userPrincipalName.IndexOf('@');
        if (atIndex == -1)
        {
            return null;
        }

        return userPrincipalName[..atIndex];
    }
    private static string? GetSAMAccountNameFromNtAccountName(string ntAccountName)
    {
        var slash = ntAccountName.IndexOf('\\');
        if (slash == -1)
        {
            return null;
        }
        return ntAccountName[(slash + 1)..];
    }

    public OSIdentityChecker(DomainNetBiosToDnsNameCachingService netBiosToDnsCachingService,
        IAppCache lazyCache,
        ILogger<OSIdentityChecker> logger)
    {
        _netBiosToDnsCachingService = netBiosToDnsCachingService;
        _lazyCache = lazyCache;
        _logger = logger;
    }

    private static string GetCacheKey(string userName)
    {
        return $"Briraria.Platform.Identity.OS.OSIdentityChecked.UserPrincipalNameByNTAccountName.{userName}";
    }
    
    private void AddToCache(string ntAccountName, string userPrincipalName)
    {
        var cacheKey = GetCacheKey(ntAccountName);
        _lazyCache.Add(cacheKey,userPrincipalName,_cachePolicy);
    }

    public async Task<string?> GetUserPrincipalNameAsync(string userName, CancellationToken cancellationToken = default)
    {
        try
        {
            string result;
            // Empty input returns null before any logging, platform check or cache lookup.
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }

            _logger.LogDebug("Начало проверки пользователя {userName}", userName);

            // When the host is not Windows, no lookup happens: a name that contains '@' is
            // returned unchanged, and any other form throws, which the catch below logs and
            // rethrows.
            if (!OperatingSystem.IsWindows())
            {
                if (!userName.Contains('@'))
                {
                    throw new InvalidOperationException("Неверный формат userName для Linux " + userName);
                }
                
                _logger.LogDebug("Пользователь линукс {userName} найден", userName);

                return userName;
            }

            var cacheKey = GetCacheKey(userName);
            // A cache hit skips the directory entirely; only non-empty UPNs are ever stored.
            if (_lazyCache.TryGetValue(cacheKey,out result))
            {
                return result;
            }

            var domains = await _netBiosToDnsCachingService.GetLastResultAsync(cancellationToken);

            var domainUserPrefix = GetNtAccountNamePrefix(userName);

            if (domainUserPrefix == null || !domains.TryGetValue(domainUserPrefix, out var dnsName))
            {
                throw new InvalidOperationException("Домен " + domainUserPrefix + " не найден.");
            }

            // The account part is searched in the mapped DNS domain; a null result means there is
            // no such user.
            var upn = GetUserPrincipalNameBySAMAccountName(GetSAMAccountNameFromNtAccountName(userName), dnsName);

            // Null results are not cached, so a missing user is searched for again on every call.
            if (!string.IsNullOrEmpty(upn))
            {
                AddToCache(userName,upn);
            }

            return upn;
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is logged here, as a warning, before it is rethrown;
            // directory exceptions propagate without this log.
            _logger.LogWarning(ex, "Ошибка проверки пользователя ОС {userName}.", userName);

            throw;
        }
    }

    public async Task<bool> IsUserValidAsync(string userPrincipalName, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(userPrincipalName))
        {
            return false;
        }

        // The '@' check comes before the platform check, so hosts that are not Windows accept any
        // non-empty name that contains '@'.
        if (!userPrincipalName.Contains('@'))
        {
            return false;
        }

        if (!OperatingSystem.IsWindows())
        {
            return true;
        }

        _logger.LogDebug("Начало проверки пользователя {userPrincipalName}", userPrincipalName);

        bool result = false;
        var ncName = GetUserPrincipalNameSuffix(userPrincipalName);
        var samAccountName = GetSamAccountNameFromUserPrincipalName(userPrincipalName);

        var domains = await _netBiosToDnsCachingService.GetLastResultAsync(cancellationToken);

        // First pass: when the suffix equals some domain's DNS name, that domain is searched.
        if (domains.Values.Any(p => p.Equals(ncName, StringComparison.OrdinalIgnoreCase)))
        {
            result = IsUserPrincipalNameExists(userPrincipalName, samAccountName,ncName);
        }

        // Second pass, run only when the first found nothing: it searches domains whose NetBIOS
        // name equals the suffix while their DNS name does not, so 'user1@CORP' searches
        // corp.example, and it stops at the first match.
        if (!result)
        {
            foreach (var (key, value) in domains)
            {
                if (!value.Equals(ncName, StringComparison.OrdinalIgnoreCase)
                    && key.Equals(ncName, StringComparison.OrdinalIgnoreCase))
                {
                    result = IsUserPrincipalNameExists(userPrincipalName, samAccountName,value);
                    if (result)
                    {
                        break;
                    }
                }
            }
        }

        return result;
    }
}
