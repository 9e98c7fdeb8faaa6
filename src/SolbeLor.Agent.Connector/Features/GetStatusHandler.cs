using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class GetStatusHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<GetStatusHandler> _logger;

    public GetStatusHandler(IActiveDirectoryService directory, ILogger<GetStatusHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.GetStatus;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.GetStatusCommandReceived(_logger);
        return MethodHandling.Run<GetStatusRequest, GetStatusResponse>(
            payload,
            _ => new GetStatusResponse
            {
                LdapConnected = _directory.GetConnectionStatus(),
                MachineName = Environment.MachineName,
                Version = typeof(GetStatusHandler).Assembly.GetName().Version?.ToString() ?? "unknown",
            },
            _ => AgentMethodLog.GetStatusCommandCompleted(_logger),
            ex => AgentMethodLog.GetStatusCommandFailed(_logger, ex.Message, ex));
    }
}
