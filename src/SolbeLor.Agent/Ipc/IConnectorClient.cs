/*
 * Contract for invoking a named connector method with a JSON payload and a timeout.
 */
using SolbeLor.Agent.Contracts;
namespace SolbeLor.Agent.Ipc;

public interface IConnectorClient
{
    Task<AgentMethodResponse> Invoke(
        string method,
        string payloadJson,
        TimeSpan timeout,
        CancellationToken cancellationToken);
}
