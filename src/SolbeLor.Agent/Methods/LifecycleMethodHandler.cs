using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SolbeLor.Agent.Configuration;
using SolbeLor.Agent.Contracts;
using SolbeLor.Agent.ServiceAccount;
using SolbeLor.Agent.Updates;

namespace SolbeLor.Agent.Methods;

/// <summary>
/// The methods the agent runs itself: connector.deploy, connector.stop and agent.update.
/// </summary>
public sealed class LifecycleMethodHandler : ILifecycleMethodHandler
{
    private readonly IServiceAccountManager _serviceAccounts;
    private readonly IHostStateStore _hostState;
    private readonly IUpdateCoordinator _updates;
    private readonly AgentOptions _options;
    private readonly ILogger<LifecycleMethodHandler> _logger;

    public LifecycleMethodHandler(
        IServiceAccountManager serviceAccounts,
        IHostStateStore hostState,
        IUpdateCoordinator updates,
        IOptions<AgentOptions> options,
        ILogger<LifecycleMethodHandler> logger)
    {
        _serviceAccounts = serviceAccounts ?? throw new ArgumentNullException(nameof(serviceAccounts));
        _hostState = hostState ?? throw new ArgumentNullException(nameof(hostState));
        _updates = updates ?? throw new ArgumentNullException(nameof(updates));
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<AgentMethodResponse> Handle(string method, string payloadJson, TimeSpan timeout, CancellationToken cancellationToken)
    {
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutSource.CancelAfter(timeout);
        switch (method)
        {
            case "connector.deploy":
                string? account;
                try
                {
                    account = ReadAccount(payloadJson) ?? _options.ConnectorAccount;
                }
                catch (JsonException ex)
                {
                    return Answer(ServiceAccountAssignment.Fail($"The connector.deploy payload is not valid JSON: {ex.Message}"));
                }

                if (string.IsNullOrWhiteSpace(account))
                    return Answer(ServiceAccountAssignment.Fail("No connector account: the payload names none and Agent:ConnectorAccount is not set."));
                var assignment = await _serviceAccounts.AssignAsync(account, timeoutSource.Token);
                if (assignment.Succeeded)
                {
                    _hostState.SaveConnectorAccount(account);
                    _options.ConnectorAccount = account;
                    AgentMethodLog.ConnectorServiceAccountAssigned(_logger, account);
                }

                return Answer(assignment);
            case "connector.stop":
                var stop = await _serviceAccounts.StopAsync(timeoutSource.Token);
                if (stop.Succeeded)
                    AgentMethodLog.ConnectorServiceStopped(_logger);
                return Answer(stop);
            case "agent.update":
                return await _updates.UpdateAgentAsync(payloadJson, timeoutSource.Token);
            default:
                AgentMethodLog.LifecycleMethodNotImplemented(_logger, method);
                return new AgentMethodResponse { Status = AgentMethodStatus.NotImplemented };
        }
    }

    private static string? ReadAccount(string payloadJson) =>
        string.IsNullOrWhiteSpace(payloadJson)
            ? null
            : JsonSerializer.Deserialize<DeployPayload>(payloadJson, JsonSerializerOptions.Web)?.Account;

    private static AgentMethodResponse Answer(ServiceAccountAssignment assignment) => new()
    {
        Status = assignment.Succeeded ? AgentMethodStatus.Ok : AgentMethodStatus.Error,
        PayloadJson = JsonSerializer.Serialize(assignment, JsonSerializerOptions.Web),
    };

    private sealed record DeployPayload(string? Account);
}
