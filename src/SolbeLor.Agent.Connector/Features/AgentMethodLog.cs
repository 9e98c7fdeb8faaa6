/*
 * Partial declarations that the Microsoft.Extensions.Logging source generator fills in at build
 * time, one method per handler event. The agent's method handlers call them with their own
 * ILogger, usually a "received" call first and then a "completed" or "failed" call. Each method's
 * attribute fixes its event name, level and template. Read-style operations (find, get, status,
 * organizational units) report failures at Error and pass the exception. The write-style
 * operations (add to group, create, move, set password, unlock) report completion and failure at
 * Trace with only text, or none.
 */
namespace SolbeLor.Agent.Connector.Features;

using System;
using Microsoft.Extensions.Logging;

/// <summary>
/// Source-generated structured logging for the agent's method handlers.
/// Each method emits entry/completion/error messages with static templates -- no
/// per-request string interpolation.
/// </summary>
internal static partial class AgentMethodLog
{
    /// <summary>
    /// Logged at Warning so a request for a method name the agent does not handle stays visible
    /// under ordinary filtering; the name is carried in the structured property Method.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        EventName = "UnsupportedMethodRejected",
        Message = "Rejecting unsupported method {Method}")]
    internal static partial void UnsupportedMethodRejected(ILogger logger, string method);

    /// <summary>
    /// Generated bodies check the logger's enabled state for the level before formatting, so a call
    /// costs little when Information is filtered out.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "AddUserToGroupRequestReceived",
        Message = "Received add user to group request")]
    internal static partial void AddUserToGroupRequestReceived(ILogger logger);

    /// <summary>
    /// Trace level means this completion is only written when the configured minimum level for the
    /// category is Trace.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "AddUserToGroupRequestCompleted",
        Message = "Add user to group request completed")]
    internal static partial void AddUserToGroupRequestCompleted(ILogger logger);

    /// <summary>
    /// Only the message string is logged here; no Exception parameter exists, so no exception
    /// object or stack trace reaches the log, and the failure appears only at Trace.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "AddUserToGroupRequestFailed",
        Message = "Add user to group request failed: {Message}")]
    internal static partial void AddUserToGroupRequestFailed(ILogger logger, string message);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "CreateUserRequestReceived",
        Message = "Received create user request")]
    internal static partial void CreateUserRequestReceived(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "CreateUserRequestCompleted",
        Message = "Create user request completed")]
    internal static partial void CreateUserRequestCompleted(ILogger logger);

    /// <summary>
    /// Same shape as the add-to-group failure: a text-only Message property at Trace.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "CreateUserRequestFailed",
        Message = "Create user request failed: {Message}")]
    internal static partial void CreateUserRequestFailed(ILogger logger, string message);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "FindUserAttributeRequestReceived",
        Message = "Received find user attribute request")]
    internal static partial void FindUserAttributeRequestReceived(ILogger logger);

    /// <summary>
    /// Unlike the write operations, both completion events for the attribute lookups are
    /// Information, so they appear alongside the received event.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "FindUserAttributeRequestCompleted",
        Message = "Find user attribute request completed")]
    internal static partial void FindUserAttributeRequestCompleted(ILogger logger);

    /// <summary>
    /// The Exception parameter has no matching placeholder; the generator passes it as the log
    /// entry's exception, while {Error} binds to the error string by parameter name.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        EventName = "FindUserAttributeRequestFailed",
        Message = "Find user attribute request failed: {Error}")]
    internal static partial void FindUserAttributeRequestFailed(ILogger logger, string error, Exception exception);

    /// <summary>
    /// Count is an int, so it is recorded as a numeric structured property, for example Count = 12
    /// for twelve units.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "OrganizationalUnitsRetrieved",
        Message = "Successfully retrieved {Count} organizational units")]
    internal static partial void OrganizationalUnitsRetrieved(ILogger logger, int count);

    /// <summary>
    /// The template has no placeholder, so only the attached exception carries the failure detail.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        EventName = "OrganizationalUnitsRetrievalFailed",
        Message = "Failed to retrieve the organizational units")]
    internal static partial void OrganizationalUnitsRetrievalFailed(ILogger logger, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "GetStatusCommandReceived",
        Message = "Received get status command")]
    internal static partial void GetStatusCommandReceived(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "GetStatusCommandCompleted",
        Message = "Get status command completed")]
    internal static partial void GetStatusCommandCompleted(ILogger logger);

    /// <summary>
    /// Follows the Error pattern of the other read-style failures: text in {Error} plus the
    /// exception.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        EventName = "GetStatusCommandFailed",
        Message = "Get status command failed: {Error}")]
    internal static partial void GetStatusCommandFailed(ILogger logger, string error, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "GetUserAttributeRequestReceived",
        Message = "Received get user attribute request")]
    internal static partial void GetUserAttributeRequestReceived(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "GetUserAttributeRequestCompleted",
        Message = "Get user attribute request completed")]
    internal static partial void GetUserAttributeRequestCompleted(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Error,
        EventName = "GetUserAttributeRequestFailed",
        Message = "Get user attribute request failed: {Error}")]
    internal static partial void GetUserAttributeRequestFailed(ILogger logger, string error, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "GetUserRequestReceived",
        Message = "Received get user request")]
    internal static partial void GetUserRequestReceived(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "GetUserRequestCompleted",
        Message = "Get user request completed")]
    internal static partial void GetUserRequestCompleted(ILogger logger);

    /// <summary>
    /// Renaming the error parameter without renaming {Error} would break the generator's
    /// placeholder-to-parameter match at build time.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        EventName = "GetUserRequestFailed",
        Message = "Get user request failed: {Error}")]
    internal static partial void GetUserRequestFailed(ILogger logger, string error, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "MoveUserRequestReceived",
        Message = "Received move user request")]
    internal static partial void MoveUserRequestReceived(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "MoveUserRequestCompleted",
        Message = "Move user request completed")]
    internal static partial void MoveUserRequestCompleted(ILogger logger);

    /// <summary>
    /// Text-only at Trace, like the other write-operation failures.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "MoveUserRequestFailed",
        Message = "Move user request failed: {Message}")]
    internal static partial void MoveUserRequestFailed(ILogger logger, string message);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "SetPasswordRequestReceived",
        Message = "Received set password request")]
    internal static partial void SetPasswordRequestReceived(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "SetPasswordRequestCompleted",
        Message = "Set password request completed")]
    internal static partial void SetPasswordRequestCompleted(ILogger logger);

    /// <summary>
    /// Only the message text is logged.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "SetPasswordRequestFailed",
        Message = "Set password request failed: {Message}")]
    internal static partial void SetPasswordRequestFailed(ILogger logger, string message);

    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "UnlockAccountRequestReceived",
        Message = "Received unlock account request")]
    internal static partial void UnlockAccountRequestReceived(ILogger logger);

    /// <summary>
    /// No parameters at all, so nothing about the cause of an unlock failure is recorded by this
    /// event. The unlock operation has no completion event in this class.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Trace,
        EventName = "UnlockAccountRequestFailed",
        Message = "Unlock account request failed with an internal error")]
    internal static partial void UnlockAccountRequestFailed(ILogger logger);

    /// <summary>
    /// Information-level marker written before the organizational unit lookup. It pairs with either
    /// the retrieved event, which carries the count, or the retrieval-failed event, which carries
    /// the exception.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        EventName = "RetrievingOrganizationalUnits",
        Message = "Retrieving organizational units")]
    internal static partial void RetrievingOrganizationalUnits(ILogger logger);
}
