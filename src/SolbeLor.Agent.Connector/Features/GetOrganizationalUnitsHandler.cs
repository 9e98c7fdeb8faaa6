using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Features;

public sealed class GetOrganizationalUnitsHandler : IMethodHandler
{
    private readonly IActiveDirectoryService _directory;
    private readonly ILogger<GetOrganizationalUnitsHandler> _logger;

    public GetOrganizationalUnitsHandler(IActiveDirectoryService directory, ILogger<GetOrganizationalUnitsHandler> logger)
    {
        _directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string MethodName => AgentMethodNames.GetOrganizationalUnits;

    public Task<AgentMethodResponse> Handle(byte[] payload, CancellationToken cancellationToken)
    {
        AgentMethodLog.RetrievingOrganizationalUnits(_logger);
        return MethodHandling.Run<GetOrganizationalUnitsRequest, GetOrganizationalUnitsResponse>(
            payload,
            request => new GetOrganizationalUnitsResponse
            {
                Units = _directory
                    .GetOrganizationalUnits(request.Properties, request.IncludeMembers)
                    .Select(unit => new GetOrganizationalUnitsResponse.OrganizationalUnit
                    {
                        Name = unit.Name,
                        ObjectGuid = unit.ObjectGuid,
                        ParentObjectGuid = unit.ParentObjectGuid,
                        Members = unit.Members,
                        Properties = unit.Properties,
                    })
                    .ToList(),
            },
            response => AgentMethodLog.OrganizationalUnitsRetrieved(_logger, response.Units.Count),
            ex => AgentMethodLog.OrganizationalUnitsRetrievalFailed(_logger, ex));
    }
}
