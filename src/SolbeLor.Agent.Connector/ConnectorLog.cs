/*
 * Source-generated Error-level log methods for unhandled failures, split by whether the thrown
 * value is an Exception.
 */
using System;
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Connector;

internal static partial class ConnectorLog
{
    /// <summary>
    /// The exception is attached to the log entry, not formatted into the message.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Unhandled exception occurred")]
    internal static partial void UnhandledException(ILogger logger, Exception exception);

    /// <summary>
    /// Formats a thrown non-Exception object into the message text.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Unhandled exception occurred: {ExceptionObject}")]
    internal static partial void UnhandledNonException(ILogger logger, object exceptionObject);
}
