/*
 * Source-generated logging methods for the hub connection worker, covering missing configuration,
 * unenrolled or unusable host credentials, connection retries and losses, a successful connection,
 * and status-report problems. Each method takes an ILogger and fills the message's named
 * placeholders from its other parameters.
 */
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent;

/// <summary>
/// High-performance (source-generated) logger messages for the agent hub connection worker.
/// <para>
/// <see cref="LoggerMessageAttribute"/> generates the implementation of each message at build time.
/// </para>
/// </summary>
internal static partial class AgentHubLog
{
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Agent:ApiBaseUrl is not configured; cannot start.")]
    internal static partial void ApiBaseUrlNotConfigured(ILogger logger);

    /// <summary>
    /// The text names the registry key that should hold the HostId, and fills ExePath into a
    /// ready-to-run enroll command.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message =
            "This machine is not enrolled (no HostId in HKLM\\SOFTWARE\\SolbeLor\\Agent). " +
            "Run as administrator: \"{ExePath}\" enroll --token <enrollment-token> — " +
            "then start this service again.")]
    internal static partial void HostNotEnrolled(ILogger logger, string exePath);

    /// <summary>
    /// Unlike the not-enrolled message, the command here adds --force, and the exception is
    /// attached to the log entry rather than written into the text.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message =
            "Host credential unavailable. Re-enroll this machine: " +
            "\"{ExePath}\" enroll --token <enrollment-token> --force")]
    internal static partial void HostCredentialUnavailable(
        ILogger logger,
        string exePath,
        Exception exception);

    /// <summary>
    /// Delay is a TimeSpan, so five seconds appears as 00:00:05.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Agent connection attempt failed; retrying in {Delay}")]
    internal static partial void ConnectionAttemptFailed(ILogger logger, TimeSpan delay, Exception exception);

    /// <summary>
    /// The exception is nullable, so this can be logged without one.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Hub connection lost; reconnecting")]
    internal static partial void HubConnectionLost(ILogger logger, Exception? exception);

    [LoggerMessage(Level = LogLevel.Information, Message = "Connected to agent hub as host {HostId}")]
    internal static partial void ConnectedToHub(ILogger logger, Guid hostId);

    [LoggerMessage(Level = LogLevel.Warning, Message = "No hub connection available to report status (outcome {Outcome})")]
    internal static partial void NoHubConnectionForStatusReport(ILogger logger, string outcome);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Failed to report status (outcome {Outcome})")]
    internal static partial void StatusReportFailed(ILogger logger, string outcome, Exception exception);
}
