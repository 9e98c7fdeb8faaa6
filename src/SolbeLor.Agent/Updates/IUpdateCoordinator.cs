/*
 * Contract for running an agent update from a JSON payload asynchronously.
 */
using SolbeLor.Agent.Contracts;
namespace SolbeLor.Agent.Updates;

public interface IUpdateCoordinator
{
    Task<AgentMethodResponse> UpdateAgentAsync(string payloadJson, CancellationToken cancellationToken);
}
