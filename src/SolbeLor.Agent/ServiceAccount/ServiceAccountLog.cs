/*
 * Declares partial logging methods whose bodies the Microsoft.Extensions.Logging source generator
 * fills in from each LoggerMessage attribute, so callers pass an ILogger and typed values instead
 * of formatting strings themselves. Each placeholder in a message template is bound to the
 * parameter of the same name, and an Exception parameter is attached to the log entry rather than
 * rendered into the text. No EventId is set on any of them. The messages cover granting rights and
 * access, reconfiguring and starting the connector service, reverting it on failure, and stopping
 * it.
 */
using System;
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.ServiceAccount;

/// <summary>
/// Source-generated trace messages for the start-connector / stop-connector commands.
/// </summary>
internal static partial class ServiceAccountLog
{
    // --- start-connector ---

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "(dev) start-connector is only supported on Windows hosts; ignoring {Account}")]
    internal static partial void StartConnectorUnsupported(ILogger logger, string account);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Granted {Right} to the connector account")]
    internal static partial void LogonRightGranted(ILogger logger, string right);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Reconfigured {Service} to run as {Account} (auto-start)")]
    internal static partial void ConnectorServiceReconfigured(ILogger logger, string service, string account);

    /// <summary>
    /// Logged at Warning, not Error: the message says the step is skipped, so a missing key is
    /// reported as non-fatal.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Agent registry key {Key} not found; skipped granting connector read access")]
    internal static partial void AgentRegistryKeyNotFound(ILogger logger, string key);

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Agent:ConnectorLogsPath is not set; skipped granting connector write access to its logs")]
    internal static partial void ConnectorLogsPathNotSet(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Granted the connector account access to its registry key and logs at {Path}")]
    internal static partial void ConnectorResourceAccessGranted(ILogger logger, string path);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Connector service {Service} is running")]
    internal static partial void ConnectorServiceRunning(ILogger logger, string service);

    /// <summary>
    /// The exception parameter has no placeholder in the template; the generator passes it to the
    /// logger as the entry's exception, so its stack trace is kept.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Could not start connector service {Service}")]
    internal static partial void ConnectorServiceStartFailed(ILogger logger, string service, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Configuring the connector service account failed")]
    internal static partial void ServiceAccountConfigurationFailed(ILogger logger, Exception exception);

    /// <summary>
    /// This Warning pairs with the Error below it: this one reports a revert that succeeded, and
    /// the next reports a revert that threw, which may leave the service set to auto-start.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Connector start failed after the account change; reverted {Service} to demand-start to avoid auto-launching under the new account")]
    internal static partial void ConnectorRevertedToDemandStart(ILogger logger, string service);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Could not revert connector {Service} to demand-start after a failed account assignment; it may auto-start under the new account on reboot")]
    internal static partial void ConnectorRevertToDemandStartFailed(ILogger logger, string service, Exception exception);

    /// <summary>
    /// Status is a uint so it can carry the raw return code of the Win32 NetQueryServiceAccount
    /// call unchanged; the message states that the service start, not this query, is taken as
    /// confirmation.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "NetQueryServiceAccount({Account}) returned {Status}; proceeding on the service start as proof")]
    internal static partial void ServiceAccountQueryInconclusive(ILogger logger, string account, uint status);

    // --- stop-connector ---

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Connector service {Service} is already stopped (demand-start)")]
    internal static partial void ConnectorServiceAlreadyStopped(ILogger logger, string service);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Connector service {Service} is stopped (demand-start)")]
    internal static partial void ConnectorServiceStopped(ILogger logger, string service);

    /// <summary>
    /// Code and exception are separate parameters: {Code} renders the Win32 error number in the
    /// text, while the exception is attached to the entry.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Could not reconfigure connector service {Service} start type (Win32 {Code})")]
    internal static partial void ConnectorStartTypeChangeFailed(ILogger logger, string service, int code, Exception exception);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Could not stop connector service {Service}")]
    internal static partial void ConnectorServiceStopFailed(ILogger logger, string service, Exception exception);

    /// <summary>
    /// Unlike StartConnectorUnsupported, this method takes no account parameter, since its template
    /// has no placeholder.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "(dev) stop-connector is only supported on Windows hosts")]
    internal static partial void StopConnectorUnsupported(ILogger logger);
}
