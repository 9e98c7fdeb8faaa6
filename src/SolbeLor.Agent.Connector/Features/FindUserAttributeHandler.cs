using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class FindUserAttributeHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<FindUserAttributeHandler> _logger;

    public FindUserAttributeHandler(IActiveDirectoryService directory, ILogger<FindUserAttributeHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.FindUserAttribute;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.FindUserAttributeRequestReceived(_logger);
        return MethodHandling.Run<FindUsersByAttributeRequest, FindUsersByAttributeResponse>(
            payload,
            request => new FindUsersByAttributeResponse
            {
                SamAccountNames = _directory.FindUsersByAttribute(request.Attribute, request.Value),
            },
            _ => AgentMethodLog.FindUserAttributeRequestCompleted(_logger),
            ex => AgentMethodLog.FindUserAttributeRequestFailed(_logger, ex.Message, ex));
    }
}
