using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace SolbeLor.Agent.Connector.Utilities;

public static class PrincipalContextExtensions
{
    /// <summary>
    /// Creates a DirectoryEntry that can be used for direct DirectoryService access
    /// </summary>
    /// <param name="container">The organizational unit to search in (optional)</param>
    /// <returns>A DirectoryEntry for the specified container</returns>
    public static DirectoryEntry CreateDirectoryEntry(
        this PrincipalContext context,
        string? container = null
    )
    {
        var ldapPath = string.IsNullOrEmpty(container)
            ? $"LDAP://{context.Name}"
            : $"LDAP://{context.Name}/{container}";

        // Null user and password bind with the process's own credentials. Secure and Encryption
        // request Negotiate authentication with the traffic encrypted.
        return new DirectoryEntry(
            ldapPath,
            null,
            null,
            AuthenticationTypes.Secure | AuthenticationTypes.Encryption
        );
    }
}
