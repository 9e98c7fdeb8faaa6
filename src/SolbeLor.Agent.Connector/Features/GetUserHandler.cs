using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class GetUserHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<GetUserHandler> _logger;

    public GetUserHandler(IActiveDirectoryService directory, ILogger<GetUserHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.GetUser;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.GetUserRequestReceived(_logger);
        return MethodHandling.Run<GetUserRequest, GetUserResponse>(
            payload,
            request => new GetUserResponse { Blob = _directory.GetUser(request.Sid) },
            _ => AgentMethodLog.GetUserRequestCompleted(_logger),
            ex => AgentMethodLog.GetUserRequestFailed(_logger, ex.Message, ex));
    }
}
