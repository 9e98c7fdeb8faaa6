/*
 * Declares compile-time generated logging methods for Active Directory user operations: password
 * set, account unlock, connection status checks, user and attribute lookups, organizational unit
 * retrieval, user creation, moves and group membership. Each partial method gets its body from the
 * Microsoft.Extensions.Logging source generator, which checks whether the level is enabled before
 * formatting and binds each {Placeholder} in the template to the parameter of the same name.
 * Regions group the messages by operation. Where an operation has both a start message and a
 * result message, the pair lets a reader tell which step a failure came after.
 */
using Microsoft.Extensions.Logging;
using System;

namespace SolbeLor.Agent.Connector.Services;

internal static partial class ActiveDirectoryLog
{
    #region PasswordSet

    /// <summary>
    /// The explicit ILogger parameter marks this as the static form of a generated log method, so
    /// callers pass their own logger; the value passed for sid fills the {Sid} placeholder.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Initiating password set for user \"{Sid}\".")]
    internal static partial void InitiatingPasswordSet(ILogger logger, string sid);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Found AD user: {Sid} and invoking SetPassword")]
    internal static partial void InvokingSetPassword(ILogger logger, string sid);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Unlocking AD user: {Sid}")]
    internal static partial void UnlockingUser(ILogger logger, string sid);

    /// <summary>
    /// The text matches UnlockAccountFailed, but this one logs at Warning. In logs, the level tells
    /// an unlock attempt made before setting a password apart from a standalone unlock.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Unable to unlock the account for {Sid}")]
    internal static partial void UnlockBeforePasswordSetFailed(
        ILogger logger, string sid, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Password change committed successfully for user: {Sid}")]
    internal static partial void PasswordSetCommitted(ILogger logger, string sid);

    /// <summary>
    /// An Exception parameter is attached to the log entry as its exception, not as a template
    /// value, so its message and stack trace are kept even though the text has no placeholder for
    /// it.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Failed to set password for user: {Sid}")]
    internal static partial void PasswordSetFailed(ILogger logger, string sid, Exception exception);

    #endregion

    #region UnlockAccount

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Initiating unlock account for user \"{Sid}\".")]
    internal static partial void InitiatingUnlockAccount(ILogger logger, string sid);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Account for user {Sid} has been unlocked")]
    internal static partial void AccountUnlocked(ILogger logger, string sid);

    /// <summary>
    /// Logged at Information, not as an error, because an account that is already unlocked is
    /// reported as a normal result.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "The account for user {Sid} is already unlocked")]
    internal static partial void AccountAlreadyUnlocked(ILogger logger, string sid);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Unable to unlock the account for: {Sid}")]
    internal static partial void UnlockAccountFailed(ILogger logger, string sid, Exception exception);

    #endregion

    #region GetConnectorStatus

    /// <summary>
    /// Has no arguments other than the logger, so the generator can emit the message without any
    /// template values.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Checking LDAP connection status")]
    internal static partial void CheckingConnectionStatus(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Error checking connection status")]
    internal static partial void ConnectionStatusCheckFailed(ILogger logger, Exception exception);

    #endregion

    #region GetUser

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Failed to retrieve user: {Sid}")]
    internal static partial void GetUserFailed(ILogger logger, string sid, Exception exception);

    #endregion

    #region GetUserAttribute

    /// <summary>
    /// Placeholders bind by name, not by position. The attribute argument comes before sid to match
    /// the order of {Attribute} and {Sid} in the text, which keeps calls readable.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Failed to get user attribute {Attribute} for user: {Sid}")]
    internal static partial void GetUserAttributeFailed(
        ILogger logger, string attribute, string sid, Exception exception);

    #endregion

    #region FindUsersByAttribute

    /// <summary>
    /// Both the attribute name and the searched value appear in the message text, so whatever value
    /// the caller searched for is written to the log as given.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Failed to find user by attribute {Attribute}={Value}")]
    internal static partial void FindUsersByAttributeFailed(
        ILogger logger, string attribute, string value, Exception exception);

    #endregion

    #region GetOrganizationalUnits

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Retrieving organizational units")]
    internal static partial void RetrievingOrganizationalUnits(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Successfully retrieved organizational units")]
    internal static partial void OrganizationalUnitsRetrieved(ILogger logger);

    /// <summary>
    /// Takes a Guid, not a string, so structured log sinks keep the parent's object GUID as a typed
    /// value. Warning level marks a failure under one parent, not a failed retrieval overall.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Failed to retrieve child organizational units for parent: {ParentObjectGuid}")]
    internal static partial void ChildOrganizationalUnitsRetrievalFailed(
        ILogger logger, Guid parentObjectGuid, Exception exception);

    #endregion
    #region CreateUser

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Initiating user creation for \"{SamAccountName}\" in \"{OrganizationalUnit}\".")]
    internal static partial void InitiatingUserCreation(ILogger logger, string samAccountName, string organizationalUnit);

    /// <summary>
    /// Warning, not Error: the message text itself states that the user still exists after this
    /// failure, only without the proxyAddresses value.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Failed to set proxyAddresses for user {SamAccountName}; the user was created without it")]
    internal static partial void ProxyAddressesSetFailed(ILogger logger, string samAccountName, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "User {SamAccountName} created in {OrganizationalUnit}")]
    internal static partial void UserCreated(ILogger logger, string samAccountName, string organizationalUnit);

    #endregion
    #region MoveUser

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Initiating move of user \"{SamAccountName}\" to \"{OrganizationalUnit}\".")]
    internal static partial void InitiatingUserMove(ILogger logger, string samAccountName, string organizationalUnit);

    /// <summary>
    /// A no-op outcome gets its own Information message, separate from UserMoved, so a skipped move
    /// can be found by text.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "User {SamAccountName} is already in {OrganizationalUnit}")]
    internal static partial void UserAlreadyInOrganizationalUnit(ILogger logger, string samAccountName, string organizationalUnit);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "User {SamAccountName} moved to {OrganizationalUnit}")]
    internal static partial void UserMoved(ILogger logger, string samAccountName, string organizationalUnit);

    #endregion
    #region AddUserToGroup

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Initiating add of user \"{SamAccountName}\" to group \"{GroupDistinguishedName}\".")]
    internal static partial void InitiatingAddUserToGroup(ILogger logger, string samAccountName, string groupDistinguishedName);

    /// <summary>
    /// As with the move messages, a user who is already a member is logged apart from
    /// UserAddedToGroup at the same level.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "User {SamAccountName} is already a member of {GroupDistinguishedName}")]
    internal static partial void UserAlreadyGroupMember(ILogger logger, string samAccountName, string groupDistinguishedName);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "User {SamAccountName} added to group {GroupDistinguishedName}")]
    internal static partial void UserAddedToGroup(ILogger logger, string samAccountName, string groupDistinguishedName);

    #endregion
}
