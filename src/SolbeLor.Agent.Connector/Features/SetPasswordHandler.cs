using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class SetPasswordHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<SetPasswordHandler> _logger;

    public SetPasswordHandler(IActiveDirectoryService directory, ILogger<SetPasswordHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.SetPassword;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.SetPasswordRequestReceived(_logger);
        return MethodHandling.Run<ChangePasswordRequest, ChangePasswordResponse>(
            payload,
            request =>
            {
                _directory.SetPassword(request.Sid, request.NewPassword);
                return new ChangePasswordResponse { Success = true };
            },
            _ => AgentMethodLog.SetPasswordRequestCompleted(_logger),
            ex => AgentMethodLog.SetPasswordRequestFailed(_logger, ex.Message));
    }
}
