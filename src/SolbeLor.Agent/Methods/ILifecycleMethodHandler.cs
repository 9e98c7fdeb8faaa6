/*
 * Contract for handling a named lifecycle method call with a JSON payload and a timeout.
 */
using SolbeLor.Agent.Contracts;
namespace SolbeLor.Agent.Methods;

public interface ILifecycleMethodHandler
{
    Task<AgentMethodResponse> Handle(
        string method,
        string payloadJson,
        TimeSpan timeout,
        CancellationToken cancellationToken);
}
