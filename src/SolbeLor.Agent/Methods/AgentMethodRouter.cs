using Microsoft.Extensions.Logging;
using SolbeLor.Agent.Contracts;
using SolbeLor.Agent.Ipc;

namespace SolbeLor.Agent.Methods;

/// <summary>
/// Routes a hub method: connector.* and agent.* run in the agent, directory methods go over the
/// pipe to the connector, and any other name is rejected before IPC.
/// </summary>
public sealed class AgentMethodRouter
{
    private static readonly TimeSpan DirectoryMethodTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan LifecycleMethodTimeout = TimeSpan.FromMinutes(10);

    private readonly ILifecycleMethodHandler _lifecycle;
    private readonly IConnectorClient _connector;
    private readonly ILogger<AgentMethodRouter> _logger;

    public AgentMethodRouter(ILifecycleMethodHandler lifecycle, IConnectorClient connector, ILogger<AgentMethodRouter> logger)
    {
        _lifecycle = lifecycle ?? throw new ArgumentNullException(nameof(lifecycle));
        _connector = connector ?? throw new ArgumentNullException(nameof(connector));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<AgentMethodResponse> RouteAsync(string method, string payloadJson, CancellationToken cancellationToken)
    {
        if (method.StartsWith("connector.", StringComparison.Ordinal) || method.StartsWith("agent.", StringComparison.Ordinal))
            return _lifecycle.Handle(method, payloadJson, LifecycleMethodTimeout, cancellationToken);

        if (AgentMethodNames.Directory.Contains(method))
            return _connector.Invoke(method, payloadJson, DirectoryMethodTimeout, cancellationToken);

        AgentMethodLog.UnsupportedMethodRejected(_logger, method);
        return Task.FromResult(new AgentMethodResponse { Status = AgentMethodStatus.Unsupported });
    }
}
