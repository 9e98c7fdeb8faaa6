/*
 * A host state store that persists nothing: each save call only writes an Information log entry
 * through HostStateLog, so saved values are gone when the process ends.
 */
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Configuration;

public sealed class InMemoryHostStateStore : IHostStateStore
{
    private readonly ILogger<InMemoryHostStateStore> _logger;

    public InMemoryHostStateStore(ILogger<InMemoryHostStateStore> logger)
    {
        // A null logger fails here, at construction, rather than on the first save.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void SaveHostId(Guid hostId) => HostStateLog.WouldPersistHostId(_logger, hostId);
    public void SaveCertThumbprint(string thumbprint) => HostStateLog.WouldPersistCertThumbprint(_logger, thumbprint);
    public void SaveConnectorAccount(string accountName) => HostStateLog.WouldPersistConnectorAccount(_logger, accountName);
}
