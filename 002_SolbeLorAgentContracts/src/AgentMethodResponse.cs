namespace SolbeLor.Agent.Contracts;

/// <summary>
/// Wrapper around a method response
/// </summary>
public record AgentMethodResponse
{
    /// <summary>
    /// Current status of the response
    /// </summary>
    public required string Status { get; init; }

    /// <summary>
    /// JSON payload. Empty string if the response returned no content.
    /// </summary>
    public string PayloadJson { get; init; } = string.Empty;
}
