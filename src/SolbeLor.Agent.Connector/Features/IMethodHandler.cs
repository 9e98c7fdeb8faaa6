/*
 * Handlers serve one agent method, named by MethodName, turning a raw byte payload into a response
 * asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features
{
    public interface IMethodHandler
    {
        string MethodName { get; }
        Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken);
    }
}
