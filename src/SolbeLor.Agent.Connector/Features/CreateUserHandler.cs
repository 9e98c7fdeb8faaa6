using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class CreateUserHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<CreateUserHandler> _logger;

    public CreateUserHandler(IActiveDirectoryService directory, ILogger<CreateUserHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.CreateUser;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.CreateUserRequestReceived(_logger);
        return MethodHandling.Run<CreateUserRequest, CreateUserResponse>(
            payload,
            request =>
            {
                var created = _directory.CreateUser(
                    request.SamAccountName,
                    request.UserPrincipalName,
                    request.OrganizationalUnit,
                    request.DisplayName!,
                    request.GivenName!,
                    request.Surname!,
                    request.EmailAddress!,
                    request.EmployeeId!);
                return new CreateUserResponse
                {
                    Success = true,
                    ObjectGuid = created.ObjectGuid,
                    DistinguishedName = created.DistinguishedName,
                };
            },
            _ => AgentMethodLog.CreateUserRequestCompleted(_logger),
            ex => AgentMethodLog.CreateUserRequestFailed(_logger, ex.Message));
    }
}
