/*
 * Contract for reporting agent status and update outcomes, with methods to set and clear the
 * SignalR hub connection that is used.
 */
using Microsoft.AspNetCore.SignalR.Client;
using SolbeLor.Agent.Connector;

namespace SolbeLor.Agent;

public interface IAgentStatusReporter
{
    void SetConnection(HubConnection connection);

    void ClearConnection(HubConnection connection);

    Task ReportAsync(CancellationToken cancellationToken);

    Task ReportUpdateOutcomeAsync(string outcome, string? error, CancellationToken cancellationToken);
}
