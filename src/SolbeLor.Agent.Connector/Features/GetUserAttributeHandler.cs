using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class GetUserAttributeHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<GetUserAttributeHandler> _logger;

    public GetUserAttributeHandler(IActiveDirectoryService directory, ILogger<GetUserAttributeHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.GetUserAttribute;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.GetUserAttributeRequestReceived(_logger);
        return MethodHandling.Run<GetUserAttributeRequest, GetUserAttributeResponse>(
            payload,
            request =>
            {
                var (value, _) = _directory.GetUserAttribute(request.Sid, request.Attribute);
                return new GetUserAttributeResponse
                {
                    Attribute = request.Attribute,
                    Value = value,
                    Type = value?.GetType().Name ?? string.Empty,
                };
            },
            _ => AgentMethodLog.GetUserAttributeRequestCompleted(_logger),
            ex => AgentMethodLog.GetUserAttributeRequestFailed(_logger, ex.Message, ex));
    }
}
