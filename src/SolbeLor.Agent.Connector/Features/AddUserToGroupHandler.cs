using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class AddUserToGroupHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<AddUserToGroupHandler> _logger;

    public AddUserToGroupHandler(IActiveDirectoryService directory, ILogger<AddUserToGroupHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.AddUserToGroup;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.AddUserToGroupRequestReceived(_logger);
        return MethodHandling.Run<AddUserToGroupRequest, AddUserToGroupResponse>(
            payload,
            request =>
            {
                _directory.AddUserToGroup(request.SamAccountName, request.GroupDistinguishedName);
                return new AddUserToGroupResponse { Success = true };
            },
            _ => AgentMethodLog.AddUserToGroupRequestCompleted(_logger),
            ex => AgentMethodLog.AddUserToGroupRequestFailed(_logger, ex.Message));
    }
}
