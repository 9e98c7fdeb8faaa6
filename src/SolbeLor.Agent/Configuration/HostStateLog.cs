/*
 * Source-generated Information-level log messages for a host id, certificate thumbprint or
 * connector account that would be persisted; InMemoryHostStateStore calls them in place of real
 * storage.
 */
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Configuration;

internal static partial class HostStateLog
{
    [LoggerMessage(Level = LogLevel.Information, Message = "(dev) Would persist HostId {HostId}")]
    internal static partial void WouldPersistHostId(ILogger logger, Guid hostId);

    [LoggerMessage(Level = LogLevel.Information, Message = "(dev) Would persist CertThumbprint {Thumbprint}")]
    internal static partial void WouldPersistCertThumbprint(ILogger logger, string thumbprint);

    [LoggerMessage(Level = LogLevel.Information, Message = "(dev) Would persist ConnectorAccount {Account}")]
    internal static partial void WouldPersistConnectorAccount(ILogger logger, string account);
}
