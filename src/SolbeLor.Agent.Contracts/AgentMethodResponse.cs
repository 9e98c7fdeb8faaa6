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

/// <summary>
/// The words <see cref="AgentMethodResponse.Status"/> takes.
/// </summary>
public static class AgentMethodStatus
{
    public const string Ok = "Ok";
    public const string Error = "Error";
    public const string Unsupported = "Unsupported";
    public const string NotImplemented = "NotImplemented";
    public const string Unavailable = "Unavailable";
}
