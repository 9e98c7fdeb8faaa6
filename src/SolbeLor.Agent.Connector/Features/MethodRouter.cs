using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

/// <summary>
/// Hands each call to the handler whose MethodName matches; any other name is Unsupported.
/// </summary>
public sealed class MethodRouter
{
    private readonly Dictionary<string, IMethodHandler> _handlers;
    private readonly ILogger<MethodRouter> _logger;

    public MethodRouter(IEnumerable<IMethodHandler> handlers, ILogger<MethodRouter> logger)
    {
        _handlers = handlers.ToDictionary(handler => handler.MethodName, StringComparer.Ordinal);
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<AgentMethodResponse> Route(string method, byte[] payload, CancellationToken cancellationToken)
    {
        if (_handlers.TryGetValue(method, out var handler))
        {
            return handler.Handle(payload, cancellationToken);
        }

        AgentMethodLog.UnsupportedMethodRejected(_logger, method);
        return Task.FromResult(new AgentMethodResponse { Status = AgentMethodStatus.Unsupported });
    }
}
