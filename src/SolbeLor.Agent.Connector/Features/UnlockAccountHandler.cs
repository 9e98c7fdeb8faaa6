using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class UnlockAccountHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<UnlockAccountHandler> _logger;

    public UnlockAccountHandler(IActiveDirectoryService directory, ILogger<UnlockAccountHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.UnlockAccount;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.UnlockAccountRequestReceived(_logger);
        return MethodHandling.Run<UnlockAccountRequest, UnlockAccountResponse>(
            payload,
            request => new UnlockAccountResponse { Success = _directory.UnlockAccount(request.Sid) },
            _ => { },
            _ => AgentMethodLog.UnlockAccountRequestFailed(_logger));
    }
}
