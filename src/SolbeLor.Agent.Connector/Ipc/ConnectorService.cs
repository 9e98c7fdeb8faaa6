using Grpc.Core;
using SolbeLor.Agent.Connector.Features;

namespace SolbeLor.Agent.Connector.Ipc;

/// <summary>
/// The agent's one gRPC call: the method name and payload go to the MethodRouter.
/// </summary>
public sealed class ConnectorService : Connector.ConnectorBase
{
    private readonly MethodRouter _router;

    public ConnectorService(MethodRouter router)
    {
        _router = router ?? throw new ArgumentNullException(nameof(router));
    }

    public override async Task<InvokeReply> Invoke(InvokeRequest request, ServerCallContext context)
    {
        var response = await _router.Route(request.Method, request.Payload.ToByteArray(), context.CancellationToken);
        return new InvokeReply { Status = response.Status, PayloadJson = response.PayloadJson };
    }
}
