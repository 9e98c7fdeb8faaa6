/*
 * Declares directory operations on user accounts and organizational units: password resets,
 * unlocking, attribute lookups and searches, account creation, moves, group membership and a
 * connection check.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace SolbeLor.Agent.Connector.Services
{
    public interface IActiveDirectoryService
    {
        void SetPassword(string sid, string newPassword);
        bool UnlockAccount(string sid);
        bool GetConnectionStatus();
        string GetUser(string sid);
        (object val, string username) GetUserAttribute(string sid, string attribute);
        List<string> FindUsersByAttribute(string attribute, string value);
        IReadOnlyList<OrganizationalUnit> GetOrganizationalUnits(IReadOnlyList<string> properties, bool includeMembers = false);
        CreatedUser CreateUser(string samAccountName,string userPrincipalName,string organizationalUnit,string displayName,string givenName, string surname, string emailAddress, string employeeId);

        /// <summary>
        /// Unlike the lookups above, which take a SID, moves and group changes identify the account
        /// by its SAM account name.
        /// </summary>
        void MoveUser(string samAccountName, string organizationalUnit);
        void AddUserToGroup(string samAccountName, string groupDistinguishedName);
    }
}
