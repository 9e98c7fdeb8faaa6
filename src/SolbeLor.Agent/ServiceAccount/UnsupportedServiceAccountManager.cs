/*
 * Stands in for the service-account manager on hosts other than Windows. Both operations log the
 * request and return an already-completed task holding a failed assignment that names the
 * Windows-only requirement. They do no other work and ignore the cancellation token.
 */
namespace SolbeLor.Agent.ServiceAccount;

/// <summary>The non-Windows stub: the hidden command is accepted and soft-fails with the exact reason.</summary>
public sealed class UnsupportedServiceAccountManager : IServiceAccountManager
{
    private readonly ILogger<UnsupportedServiceAccountManager> _logger;

    public UnsupportedServiceAccountManager(ILogger<UnsupportedServiceAccountManager> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// The account name is used only in the log entry.
    /// </summary>
    public Task<ServiceAccountAssignment> AssignAsync(string accountName, CancellationToken cancellationToken)
    {
        ServiceAccountLog.StartConnectorUnsupported(_logger, accountName);
        return Task.FromResult(ServiceAccountAssignment.Fail("start-connector is only supported on Windows hosts."));
    }

    public Task<ServiceAccountAssignment> StopAsync(CancellationToken cancellationToken)
    {
        ServiceAccountLog.StopConnectorUnsupported(_logger);
        return Task.FromResult(ServiceAccountAssignment.Fail("stop-connector is only supported on Windows hosts."));
    }
}
