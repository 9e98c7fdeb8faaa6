/*
 * Turns a directory entry for an organizational unit into an OrganizationalUnit value: its name,
 * its objectGUID, the requested properties that hold a value and, optionally, the account names of
 * users directly inside it.
 */
using System.DirectoryServices;
using SolbeLor.Agent.Connector.Services;

namespace SolbeLor.Agent.Connector.Utilities;

public static class DirectoryEntryExtensions
{
    public static OrganizationalUnit ToOrganizationalUnit(
        this DirectoryEntry entry,
        Guid? parentId,
        IReadOnlyList<string> propertyNames,
        bool loadMembers
    )
    {
        var ouName = entry.Properties["name"].Value!.ToString() ?? string.Empty;
        // objectGUID is stored as a byte array, which is turned into a Guid; a missing name or
        // GUID makes this throw.
        var ouId = new Guid((byte[])entry.Properties["objectGUID"].Value!);

        // Requested properties without a value are left out, so the dictionary may hold fewer
        // entries than propertyNames.
        var properties = propertyNames
            .Select(propertyName => entry.Properties[propertyName])
            .Where(x => x is not null && x.Value is not null)
            .ToDictionary(x => x.PropertyName, x => x.Value!);

        return new OrganizationalUnit(
            parentId,
            ouName,
            ouId,
            loadMembers ? LoadDirectMembers(entry) : [],
            properties
        );
    }

    private static List<string> LoadDirectMembers(DirectoryEntry entry)
    {
        // OneLevel limits the search to direct children, and the filter removes computers, which
        // also carry objectClass user.
        using var searcher = new DirectorySearcher(entry)
        {
            SearchScope = SearchScope.OneLevel,
            Filter = "(&(objectClass=user)(!(objectClass=computer)))",
        };
        searcher.PropertiesToLoad.Add("sAMAccountName");

        using var members = searcher.FindAll();

        // Results without sAMAccountName are skipped, and any multi-valued names are flattened
        // into the list.
        return members
            .Cast<System.DirectoryServices.SearchResult>()
            .Where(sr => sr.Properties["sAMAccountName"].Count > 0)
            .SelectMany(sr => sr.Properties["sAMAccountName"].Cast<string>())
            .ToList();
    }
}
