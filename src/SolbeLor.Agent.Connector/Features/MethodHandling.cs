using SolbeLor.Agent.Connector.Utilities;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

/// <summary>
/// The shape every handler shares: read the request, run it, answer Ok with the response, or
/// Error with the serialized exception.
/// </summary>
internal static class MethodHandling
{
    public static Task<AgentMethodResponse> Run<TRequest, TResponse>(
        byte[] payload,
        Func<TRequest, TResponse> run,
        Action<TResponse> completed,
        Action<Exception> failed)
    {
        try
        {
            var response = run(MessageSerializer.Deserialize<TRequest>(payload));
            completed(response);
            return Task.FromResult(new AgentMethodResponse
            {
                Status = AgentMethodStatus.Ok,
                PayloadJson = MessageSerializer.SerializeToJson(response),
            });
        }
        catch (Exception ex)
        {
            failed(ex);
            return Task.FromResult(new AgentMethodResponse
            {
                Status = AgentMethodStatus.Error,
                PayloadJson = ex.Serialize(),
            });
        }
    }
}
