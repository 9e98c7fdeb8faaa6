/*
 * Logging calls for connector pipe checks, each body generated from its LoggerMessage attribute,
 * with placeholders filled from the parameters after the logger.
 */
using System;
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Ipc;

internal static partial class ConnectorIpcLog
{
    /// <summary>
    /// Logged at Error with the exception passed in, so the reason the identity check failed is
    /// kept with the pipe name.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Refusing connector pipe {Pipe}: identity verification failed")]
    internal static partial void ConnectorPipeRefused(ILogger logger, string pipe, Exception exception);

    /// <summary>
    /// Method names the call that got no answer.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Connector pipe {Pipe} did not answer method {Method}")]
    internal static partial void ConnectorPipeDidNotAnswer(ILogger logger, string pipe, string method, Exception exception);

    /// <summary>
    /// Logged at Debug, so it shows only when debug logging is enabled.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, Message = "Verified connector pipe server pid {Pid} runs as {Account}")]
    internal static partial void ConnectorPipeIdentityVerified(ILogger logger, uint pid, string account);

    /// <summary>
    /// Takes no values beyond the logger.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, Message = "(dev) Skipping connector pipe identity verification off Windows.")]
    internal static partial void ConnectorPipeIdentityVerificationSkipped(ILogger logger);
}
