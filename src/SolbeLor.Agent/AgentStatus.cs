/*
 * Builds the status report the agent sends, pairing its assembly version with the connector
 * service's current state and an optional update result.
 */
using SolbeLor.Agent.Connector;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent;

internal static class AgentStatus
{
    /// <summary>
    /// Read once per process; falls back to "unknown" when the assembly carries no version.
    /// </summary>
    public static readonly string Version = typeof(AgentStatus).Assembly.GetName().Version?.ToString() ?? "unknown";

    /// <summary>
    /// Queries the connector state on each call and sends the enum as its integer value.
    /// </summary>
    public static AgentStatusReport Build(IConnectorStateProvider connectorState, string? updateOutcome = null, string? updateError = null) =>
        new()
        {
            AgentVersion = Version,
            ConnectorServiceState = (int)connectorState.GetState(),
            UpdateOutcome = updateOutcome,
            UpdateError = updateError
        };
}
