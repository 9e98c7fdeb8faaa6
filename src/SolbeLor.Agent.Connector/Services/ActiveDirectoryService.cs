using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Text;
using SolbeLor.Agent.Connector.Factories;
using SolbeLor.Agent.Connector.Utilities;

namespace SolbeLor.Agent.Connector.Services;

/// <summary>
/// IActiveDirectoryService over System.DirectoryServices.AccountManagement and
/// System.DirectoryServices. Each call binds its own context and throws what fails.
/// </summary>
public class ActiveDirectoryService : IActiveDirectoryService
{
    private readonly PrincipalContextFactory _contextFactory;
    private readonly ILogger<ActiveDirectoryService> _logger;

    public ActiveDirectoryService(PrincipalContextFactory contextFactory, ILogger<ActiveDirectoryService> logger)
    {
        _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void SetPassword(string sid, string newPassword)
    {
        ActiveDirectoryLog.InitiatingPasswordSet(_logger, sid);
        try
        {
            using var context = BindForSid(sid, out var bareSid);
            using var user = FindUserBySid(context, bareSid);
            try
            {
                if (user.IsAccountLockedOut())
                {
                    ActiveDirectoryLog.UnlockingUser(_logger, sid);
                    user.UnlockAccount();
                }
            }
            catch (Exception ex)
            {
                ActiveDirectoryLog.UnlockBeforePasswordSetFailed(_logger, sid, ex);
            }

            ActiveDirectoryLog.InvokingSetPassword(_logger, sid);
            user.SetPassword(newPassword);
            ActiveDirectoryLog.PasswordSetCommitted(_logger, sid);
        }
        catch (Exception ex)
        {
            ActiveDirectoryLog.PasswordSetFailed(_logger, sid, ex);
            throw;
        }
    }

    public bool UnlockAccount(string sid)
    {
        ActiveDirectoryLog.InitiatingUnlockAccount(_logger, sid);
        try
        {
            using var context = BindForSid(sid, out var bareSid);
            using var user = FindUserBySid(context, bareSid);
            if (!user.IsAccountLockedOut())
            {
                ActiveDirectoryLog.AccountAlreadyUnlocked(_logger, sid);
                return false;
            }

            user.UnlockAccount();
            ActiveDirectoryLog.AccountUnlocked(_logger, sid);
            return true;
        }
        catch (Exception ex)
        {
            ActiveDirectoryLog.UnlockAccountFailed(_logger, sid, ex);
            throw;
        }
    }

    public bool GetConnectionStatus()
    {
        ActiveDirectoryLog.CheckingConnectionStatus(_logger);
        try
        {
            using var context = _contextFactory.Create();
            return context.ConnectedServer is not null;
        }
        catch (Exception ex)
        {
            ActiveDirectoryLog.ConnectionStatusCheckFailed(_logger, ex);
            return false;
        }
    }

    public string GetUser(string sid)
    {
        try
        {
            using var context = BindForSid(sid, out var bareSid);
            using var user = FindUserBySid(context, bareSid);
            return user.ToJson();
        }
        catch (Exception ex)
        {
            ActiveDirectoryLog.GetUserFailed(_logger, sid, ex);
            throw;
        }
    }

    public (object val, string username) GetUserAttribute(string sid, string attribute)
    {
        try
        {
            using var context = BindForSid(sid, out var bareSid);
            using var user = FindUserBySid(context, bareSid);
            using var entry = (DirectoryEntry)user.GetUnderlyingObject();
            return (entry.Properties[attribute].Value!, user.SamAccountName);
        }
        catch (Exception ex)
        {
            ActiveDirectoryLog.GetUserAttributeFailed(_logger, attribute, sid, ex);
            throw;
        }
    }

    public List<string> FindUsersByAttribute(string attribute, string value)
    {
        try
        {
            using var context = _contextFactory.Create();
            using var root = context.CreateDirectoryEntry(context.Container);
            using var searcher = new DirectorySearcher(root)
            {
                SearchScope = SearchScope.Subtree,
                Filter = $"(&(objectClass=user)(!(objectClass=computer))({attribute}={EscapeFilterValue(value)}))",
            };
            searcher.PropertiesToLoad.Add("sAMAccountName");

            using var results = searcher.FindAll();
            return results
                .Cast<SearchResult>()
                .SelectMany(result => result.Properties["sAMAccountName"].Cast<string>())
                .ToList();
        }
        catch (Exception ex)
        {
            ActiveDirectoryLog.FindUsersByAttributeFailed(_logger, attribute, value, ex);
            throw;
        }
    }

    public IReadOnlyList<OrganizationalUnit> GetOrganizationalUnits(IReadOnlyList<string> properties, bool includeMembers = false)
    {
        ActiveDirectoryLog.RetrievingOrganizationalUnits(_logger);
        using var context = _contextFactory.Create();
        using var root = context.CreateDirectoryEntry(context.Container);

        var units = new List<OrganizationalUnit>();
        AddChildUnits(root, null);
        ActiveDirectoryLog.OrganizationalUnitsRetrieved(_logger);
        return units;

        void AddChildUnits(DirectoryEntry parent, Guid? parentId)
        {
            using var searcher = new DirectorySearcher(parent)
            {
                SearchScope = SearchScope.OneLevel,
                Filter = "(objectClass=organizationalUnit)",
            };
            using var results = searcher.FindAll();
            foreach (SearchResult result in results)
            {
                using var entry = result.GetDirectoryEntry();
                var unit = entry.ToOrganizationalUnit(parentId, properties, includeMembers);
                units.Add(unit);
                try
                {
                    AddChildUnits(entry, unit.ObjectGuid);
                }
                catch (Exception ex)
                {
                    ActiveDirectoryLog.ChildOrganizationalUnitsRetrievalFailed(_logger, unit.ObjectGuid, ex);
                }
            }
        }
    }

    public CreatedUser CreateUser(string samAccountName, string userPrincipalName, string organizationalUnit, string displayName, string givenName, string surname, string emailAddress, string employeeId)
    {
        ActiveDirectoryLog.InitiatingUserCreation(_logger, samAccountName, organizationalUnit);
        using var context = _contextFactory.Create(organizationalUnit);
        using var user = new UserPrincipal(context)
        {
            SamAccountName = samAccountName,
            UserPrincipalName = userPrincipalName,
            Name = string.IsNullOrWhiteSpace(displayName) ? samAccountName : displayName,
            DisplayName = displayName,
            GivenName = givenName,
            Surname = surname,
            EmailAddress = emailAddress,
            EmployeeId = employeeId,
        };
        user.SetPassword(PasswordGenerator.Generate());
        user.Enabled = true;
        user.Save();

        if (!string.IsNullOrWhiteSpace(emailAddress))
        {
            try
            {
                // The principal's own entry, read again below: the principal's using releases it.
                var entry = (DirectoryEntry)user.GetUnderlyingObject();
                entry.Properties["proxyAddresses"].Add($"SMTP:{emailAddress}");
                entry.CommitChanges();
            }
            catch (Exception ex)
            {
                ActiveDirectoryLog.ProxyAddressesSetFailed(_logger, samAccountName, ex);
            }
        }

        ActiveDirectoryLog.UserCreated(_logger, samAccountName, organizationalUnit);
        return new CreatedUser(user.Guid!.Value, user.DistinguishedName);
    }

    public void MoveUser(string samAccountName, string organizationalUnit)
    {
        ActiveDirectoryLog.InitiatingUserMove(_logger, samAccountName, organizationalUnit);
        using var context = _contextFactory.Create();
        using var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, samAccountName)
                         ?? throw new InvalidOperationException($"No user with sAMAccountName {samAccountName} was found.");
        using var entry = (DirectoryEntry)user.GetUnderlyingObject();
        using var parent = entry.Parent;
        if (string.Equals(parent.Properties["distinguishedName"].Value as string, organizationalUnit, StringComparison.OrdinalIgnoreCase))
        {
            ActiveDirectoryLog.UserAlreadyInOrganizationalUnit(_logger, samAccountName, organizationalUnit);
            return;
        }

        using var target = context.CreateDirectoryEntry(organizationalUnit);
        entry.MoveTo(target);
        ActiveDirectoryLog.UserMoved(_logger, samAccountName, organizationalUnit);
    }

    public void AddUserToGroup(string samAccountName, string groupDistinguishedName)
    {
        ActiveDirectoryLog.InitiatingAddUserToGroup(_logger, samAccountName, groupDistinguishedName);
        using var context = _contextFactory.Create();
        using var group = GroupPrincipal.FindByIdentity(context, IdentityType.DistinguishedName, groupDistinguishedName)
                          ?? throw new InvalidOperationException($"No group {groupDistinguishedName} was found.");
        // The request names a user by sAMAccountName, or any object by its DN.
        using var member = Principal.FindByIdentity(context, samAccountName)
                           ?? throw new InvalidOperationException($"No user or object {samAccountName} was found.");
        if (group.Members.Contains(member))
        {
            ActiveDirectoryLog.UserAlreadyGroupMember(_logger, samAccountName, groupDistinguishedName);
            return;
        }

        group.Members.Add(member);
        group.Save();
        ActiveDirectoryLog.UserAddedToGroup(_logger, samAccountName, groupDistinguishedName);
    }

    /// <summary>
    /// A domain-qualified SID (DOMAIN\S-1-5-...) binds to that domain; a bare SID binds to the
    /// configured one.
    /// </summary>
    private PrincipalContext BindForSid(string sid, out string bareSid)
    {
        var separator = sid.IndexOf('\\');
        if (separator < 0)
        {
            bareSid = sid;
            return _contextFactory.Create();
        }

        bareSid = sid[(separator + 1)..];
        return _contextFactory.CreateForDomain(sid[..separator]);
    }

    private static UserPrincipal FindUserBySid(PrincipalContext context, string sid) =>
        UserPrincipal.FindByIdentity(context, IdentityType.Sid, sid)
        ?? throw new InvalidOperationException($"No user with SID {sid} was found.");

    /// <summary>
    /// Escapes a value for an LDAP filter (RFC 4515), so it matches as given.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        var escaped = new StringBuilder(value.Length);
        foreach (var c in value)
        {
            escaped.Append(c is '\\' or '*' or '(' or ')' or '\0' ? $"\\{(int)c:x2}" : c.ToString());
        }

        return escaped.ToString();
    }
}
