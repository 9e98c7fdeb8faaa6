namespace SolbeLor.Agent.Contracts;

/// <summary>
/// Contains a nonce value.
/// </summary>
public record AgentNonceResponse(string Nonce);
