/*
 * Source-generated logging methods used by the Windows connector-state provider. A missing service
 * is logged at Debug because it maps to NotConfigured, while any other query failure is a Warning
 * and maps to Stopped.
 */
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Connector;

/// <summary>Structured log sites for connector-service state probing.</summary>
internal static partial class ConnectorStateLog
{
    [LoggerMessage(Level = LogLevel.Debug, Message = "Connector service {Service} not found")]
    internal static partial void ConnectorServiceNotFound(ILogger logger, string service, Exception exception);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Could not query connector service {Service} state")]
    internal static partial void ConnectorServiceStateQueryFailed(ILogger logger, string service, Exception exception);
}
