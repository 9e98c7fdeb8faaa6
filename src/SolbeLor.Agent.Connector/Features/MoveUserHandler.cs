using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class MoveUserHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<MoveUserHandler> _logger;

    public MoveUserHandler(IActiveDirectoryService directory, ILogger<MoveUserHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.MoveUser;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.MoveUserRequestReceived(_logger);
        return MethodHandling.Run<MoveUserRequest, MoveUserResponse>(
            payload,
            request =>
            {
                _directory.MoveUser(request.SamAccountName, request.OrganizationalUnit);
                return new MoveUserResponse { Success = true };
            },
            _ => AgentMethodLog.MoveUserRequestCompleted(_logger),
            ex => AgentMethodLog.MoveUserRequestFailed(_logger, ex.Message));
    }
}
