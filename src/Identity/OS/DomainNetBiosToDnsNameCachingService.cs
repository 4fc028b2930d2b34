/*
 * Builds a map from Windows domain NetBIOS names to DNS names by querying Active Directory, and
 * serves it through the auto-refresh caching base with a one-hour refresh interval. On a host that
 * is not Windows the result is null. Once the machine is found to be outside a domain, an empty
 * map is returned for the rest of the process. The map is filled first from the nETBIOSName and
 * dnsRoot values of the forest's Partitions container, then from the flatName and trustPartner
 * values found under the default entry, and for a duplicate name the first entry is kept.
 */
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using Briraria.Platform.AppCache;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Identity.OS;

internal class DomainNetBiosToDnsNameCachingService :
    BaseAutoRefreshCachingService<DomainNetBiosToDnsNameCachingServiceOptions, Dictionary<string, string> >
{
    /// <summary>
    /// This flag is static, so every instance shares it, and it is never reset, so later refreshes
    /// skip the directory lookup for the rest of the process.
    /// </summary>
    private static bool _computerNotInDomain;

    public DomainNetBiosToDnsNameCachingService(BaseAutoRefreshCachingServiceDependencies deps) : base(deps)
    {
    }

    public override TimeSpan RefreshInterval => TimeSpan.FromHours(1);

    /// <inheritdoc />
    protected override Task<Dictionary<string, string>?> GetFuncAsync(DomainNetBiosToDnsNameCachingServiceOptions options,
        CancellationToken cancellationToken)
    {
        // The directory queries run synchronously; the result is wrapped in a completed task, and
        // the options and the cancellation token are not used.
        return Task.FromResult<Dictionary<string, string>?>(TranslateNetBiosToDns());
    }

    private Dictionary<string, string>? TranslateNetBiosToDns()
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        // OrdinalIgnoreCase makes lookups by NetBIOS prefix ignore case, so 'corp' and 'CORP' hit
        // the same entry.
        var domains = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        if (_computerNotInDomain)
        {
            return domains;
        }

        try
        {
            // This call is only a probe: it throws ActiveDirectoryObjectNotFoundException when the
            // machine is not joined to a domain.
            Domain.GetComputerDomain();
        }
        catch (ActiveDirectoryObjectNotFoundException ex)
        {
            _computerNotInDomain = true;
            // Logged at information level; exception types other than the one caught here
            // propagate to the caller.
            Logger.LogInformation(ex, "Ошибка связи с Active Directory.");
            return domains;
        }

        using DirectoryEntry entry = new DirectoryEntry();
        // The DirectoryEntry with no arguments binds to the default naming context. Removing the
        // Domain-DNS and Schema prefixes from objectCategory leaves the fallback base for
        // Partitions: 'CN=Domain-DNS,CN=Schema,CN=Configuration,DC=x' becomes
        // 'CN=Configuration,DC=x'. If the value is null, the whole chain yields null.
        var ouName = entry.Properties["objectCategory"]?.Value?.ToString()
            .Replace("CN=Domain-DNS,", string.Empty).Replace("CN=Schema,", string.Empty);
        // The domain's distinguished name, for example 'DC=corp,DC=example', becomes the base of
        // the Configuration path that is tried first.
        var standardNamingContext = entry.Properties["distinguishedName"]?.Value?.ToString();
        string? partitionsName = null;

        if (!string.IsNullOrEmpty(standardNamingContext))
        {
            // Check if partition is present Configuration partition is present on all type of installation (Child->Parent->sibling)
            try
            {
                using var configNamingContext = new DirectoryEntry("LDAP://CN=Configuration," + standardNamingContext);
                using var searcher = new DirectorySearcher(configNamingContext) { Filter = "CN=Partitions" };
                var result = searcher.FindOne();
                if (result != null)
                {
                    // Only the base container is recorded here; the 'CN=Partitions,' prefix is
                    // added once, further down.
                    partitionsName = "CN=Configuration," + standardNamingContext;
                }
            }
            catch (DirectoryServicesCOMException)
            {
                // Catching this exception to avoid breaking when querying OU=Configuration in different forests 
                // E.g. User may or may not have access, so it is not mandatory to get the proper value
            }
        }

        // Schema partition is available on only forest root or domain controllers which as global catalog
        if (partitionsName == null && !string.IsNullOrEmpty(ouName))
        {
            // Catching exception when tailspintoys.com is not reachable
            try
            {
                using var schemaNamingContext = new DirectoryEntry("LDAP://" + ouName);
                using var searcher = new DirectorySearcher(schemaNamingContext) { Filter = "CN=Partitions" };
                var result = searcher.FindOne();
                if (result != null)
                {
                    partitionsName = ouName;
                }
            }
            catch (DirectoryServicesCOMException)
            {
            }
        }

        // If neither probe found Partitions, this block is skipped and only the flatName search
        // below fills the map.
        if (partitionsName != null)
        {
            partitionsName = "CN=Partitions," + partitionsName;
            using var entryPartition = new DirectoryEntry("LDAP://" + partitionsName);
            // The filter matches only entries that have a NetBIOS name, and each of them is paired
            // with its dnsRoot.
            using var partitionSearcher = new DirectorySearcher(entryPartition) { Filter = "(nETBIOSName=*)" };
            using var netBiosNameSearchResultCollection = partitionSearcher.FindAll();
            if (netBiosNameSearchResultCollection != null)
            {
                foreach (SearchResult netBiosNameResult in netBiosNameSearchResultCollection)
                {
                    var netBiosName = netBiosNameResult.GetDirectoryEntry().Properties["nETBIOSName"].Value.ToString();
                    // The ContainsKey check keeps the first DNS name found for a NetBIOS name,
                    // which avoids Add throwing on a duplicate key.
                    if (!domains.ContainsKey(netBiosName))
                    {
                        domains.Add(netBiosName,
                            netBiosNameResult.GetDirectoryEntry().Properties["dnsRoot"].Value.ToString());
                    }
                }
            }
        }

        // Searches under the default entry for objects that have a flatName and maps each flatName
        // to its trustPartner; these never replace names already taken from Partitions.
        using var domainSearcher = new DirectorySearcher(entry) { Filter = "(flatName=*)" };
        using var domainSearchResultCollection = domainSearcher.FindAll();
        if (domainSearchResultCollection != null)
        {
            foreach (SearchResult domainResult in domainSearchResultCollection)
            {
                var flatName = domainResult.GetDirectoryEntry().Properties["flatName"].Value.ToString();
                if (!domains.ContainsKey(flatName))
                {
                    domains.Add(flatName, domainResult.GetDirectoryEntry().Properties["trustPartner"].Value.ToString());
                }
            }
        }
        

        // The map may be empty when nothing is found; OSIdentityChecker treats a missing key as an
        // unknown domain.
        return domains;
    }
}

/// <summary>
/// An empty options type; GetFuncAsync ignores the instance it receives.
/// </summary>
internal sealed class DomainNetBiosToDnsNameCachingServiceOptions
{
}
