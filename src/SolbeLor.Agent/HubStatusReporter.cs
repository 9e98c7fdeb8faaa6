using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using SolbeLor.Agent.Connector;

namespace SolbeLor.Agent;

/// <summary>
/// Sends AgentStatus reports to the hub over the current connection; never throws.
/// </summary>
public sealed class HubStatusReporter : IAgentStatusReporter
{
    private readonly IConnectorStateProvider _connectorState;
    private readonly ILogger<HubStatusReporter> _logger;
    private HubConnection? _connection;

    public HubStatusReporter(IConnectorStateProvider connectorState, ILogger<HubStatusReporter> logger)
    {
        _connectorState = connectorState ?? throw new ArgumentNullException(nameof(connectorState));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void SetConnection(HubConnection connection) => Volatile.Write(ref _connection, connection);

    /// <summary>
    /// Clears only when the connection is still the current one.
    /// </summary>
    public void ClearConnection(HubConnection connection) => Interlocked.CompareExchange(ref _connection, null, connection);

    public Task ReportAsync(CancellationToken cancellationToken) => SendAsync(null, null, cancellationToken);

    public Task ReportUpdateOutcomeAsync(string outcome, string? error, CancellationToken cancellationToken) =>
        SendAsync(outcome, error, cancellationToken);

    private async Task SendAsync(string? outcome, string? error, CancellationToken cancellationToken)
    {
        var connection = Volatile.Read(ref _connection);
        if (connection is null)
        {
            AgentHubLog.NoHubConnectionForStatusReport(_logger, outcome ?? "none");
            return;
        }

        try
        {
            await connection.InvokeAsync("ReportStatus", AgentStatus.Build(_connectorState, outcome, error), cancellationToken);
        }
        catch (Exception ex)
        {
            AgentHubLog.StatusReportFailed(_logger, outcome ?? "none", ex);
        }
    }
}
