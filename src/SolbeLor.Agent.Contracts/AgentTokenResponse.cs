namespace SolbeLor.Agent.Contracts;

/// <summary>
/// Object containing a short lived access token and its expiration.
/// </summary>
/// <param name="AccessToken">Short lived access token that can only be used against the agent.</param>
/// <param name="ExpiresInSeconds">Number of seconds before the <paramref name="AccessToken"/> expires.</param>
public record AgentTokenResponse(string AccessToken, int ExpiresInSeconds);
