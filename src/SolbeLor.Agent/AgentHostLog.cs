using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent;

/// <summary>
/// High-performance (source-generated) logger messages for the agent host lifecycle.
/// <para>
/// <see cref="LoggerMessageAttribute"/> generates the implementation of each message at build time.
/// </para>
/// </summary>
internal static partial class AgentHostLog
{
    /// <summary>
    /// The Exception parameter is attached to the log entry as its exception rather than formatted
    /// into the message text.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Unhandled exception occurred")]
    internal static partial void UnhandledException(ILogger logger, Exception exception);

    /// <summary>
    /// For throws of non-Exception objects; the object is rendered through the placeholder since no
    /// exception slot applies.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Unhandled exception occurred: {ExceptionObject}")]
    internal static partial void UnhandledNonException(ILogger logger, object exceptionObject);
}
