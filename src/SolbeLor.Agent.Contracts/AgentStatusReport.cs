namespace SolbeLor.Agent.Contracts;

/// <summary>
/// Live operational state the Agent observes about itself and reports alongside the
/// protobuf Identity so the management API can decide whether a per-agent
/// auto-update should fire. All fields default so an older Agent that doesn't
/// populate the trailing report sends an inert status.
/// </summary>
public record AgentStatusReport
{
    /// <summary>
    /// Version the agent reports, from the <c>agent_version</c> metadata header.
    /// </summary>
    public string AgentVersion { get; init; }

    /// <summary>
    /// The Agent's internet-side <c>ConnectorService</c> running state
    /// (<c>AgentConnectorServiceState</c>).
    /// </summary>
    public int ConnectorServiceState { get; init; }

    /// <summary>
    /// Outcome of the Agent's most recent self-update attempt
    /// (<c>AgentUpdateOutcome</c>).
    /// </summary>
    public string UpdateOutcome { get; init; }

    /// <summary>
    /// Failure detail when <see cref="UpdateOutcome"/> reports a failure.
    /// </summary>
    public string UpdateError { get; init; }
}
