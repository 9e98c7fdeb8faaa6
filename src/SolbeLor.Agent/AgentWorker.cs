using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SolbeLor.Agent.Authentication;
using SolbeLor.Agent.Contracts;
using SolbeLor.Agent.Credentials;
using SolbeLor.Agent.Http;
using SolbeLor.Agent.Methods;

namespace SolbeLor.Agent;

/// <summary>
/// The service: keeps the enrolled host connected to the management API's hub, signing in with a
/// host-key assertion, reporting its status on each connect and running the methods the hub sends.
/// </summary>
public sealed class AgentWorker : BackgroundService
{
    private readonly AgentOptions _options;
    private readonly IHostCredentialProvider _credentialProvider;
    private readonly AgentApiClient _api;
    private readonly AgentClientAssertionFactory _assertions;
    private readonly IAgentStatusReporter _statusReporter;
    private readonly AgentMethodRouter _router;
    private readonly IHostApplicationLifetime _lifetime;
    private readonly ILogger<AgentWorker> _logger;

    public AgentWorker(
        IOptions<AgentOptions> options,
        IHostCredentialProvider credentialProvider,
        AgentApiClient api,
        AgentClientAssertionFactory assertions,
        IAgentStatusReporter statusReporter,
        AgentMethodRouter router,
        IHostApplicationLifetime lifetime,
        ILogger<AgentWorker> logger)
    {
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _credentialProvider = credentialProvider ?? throw new ArgumentNullException(nameof(credentialProvider));
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _assertions = assertions ?? throw new ArgumentNullException(nameof(assertions));
        _statusReporter = statusReporter ?? throw new ArgumentNullException(nameof(statusReporter));
        _router = router ?? throw new ArgumentNullException(nameof(router));
        _lifetime = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Used only to name this executable in the two startup failure logs.
        var exePath = Environment.ProcessPath ?? AppContext.BaseDirectory;
        // With no host id there is no identity to sign in as, so the application is stopped
        // instead of retrying.
        if (_options.HostId is not { } hostId)
        {
            AgentHubLog.HostNotEnrolled(_logger, exePath);
            _lifetime.StopApplication();
            return;
        }

        IHostCredentials credentials;
        try
        {
            // A failure to load is fatal, and the worker never connects without credentials.
            credentials = _credentialProvider.Load(stoppingToken);
        }
        catch (Exception ex)
        {
            AgentHubLog.HostCredentialUnavailable(_logger, exePath, ex);
            _lifetime.StopApplication();
            return;
        }

        var reconnectPolicy = new AgentReconnectPolicy();
        // SignalR calls the token provider on every connect and reconnect, so each attempt signs a
        // fresh nonce and gets a new token.
        await using var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(new Uri(_options.ApiBaseUrl), _options.HubPath), http =>
                http.AccessTokenProvider = () => GetAccessTokenAsync(hostId, credentials, stoppingToken)!)
            .WithAutomaticReconnect(reconnectPolicy)
            .Build();
        // Every hub InvokeMethod call is answered with the router's response, and each call gets
        // the stopping token.
        connection.On<string, string, AgentMethodResponse>(
            "InvokeMethod", (method, payloadJson) => _router.RouteAsync(method, payloadJson, stoppingToken));
        connection.Reconnecting += exception =>
        {
            AgentHubLog.HubConnectionLost(_logger, exception);
            // Status reports stop using this connection until a reconnect sets it again.
            _statusReporter.ClearConnection(connection);
            return Task.CompletedTask;
        };
        connection.Reconnected += connectionId =>
        {
            // Reported in the background: the report goes over the connection raising this event.
            _ = OnConnectedAsync(connection, hostId, stoppingToken);
            return Task.CompletedTask;
        };

        var started = DateTime.UtcNow;
        // Automatic reconnect covers only drops after a successful start, so the first start is
        // retried here with the same policy's delays.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                // Once stoppingToken is cancelled, the catch filter lets the failure propagate and
                // ExecuteAsync ends.
                await connection.StartAsync(stoppingToken);
                break;
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
            {
                // attempt starts at 0, so the first failed start asks the policy for retry 0.
                var delay = reconnectPolicy.NextRetryDelay(new RetryContext
                {
                    PreviousRetryCount = attempt,
                    ElapsedTime = DateTime.UtcNow - started,
                    RetryReason = ex,
                })!.Value;
                AgentHubLog.ConnectionAttemptFailed(_logger, delay, ex);
                // Cancelled during the wait, Task.Delay throws, which also ends the loop.
                await Task.Delay(delay, stoppingToken);
            }
        }

        // Reconnected fires only after a reconnect, never after StartAsync, so the first
        // connection is reported here.
        await OnConnectedAsync(connection, hostId, stoppingToken);
        try
        {
            // Holds the connection open until shutdown. Cancellation is the normal exit and is
            // swallowed.
            await Task.Delay(Timeout.Infinite, stoppingToken);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // This runs before await using disposes the connection at method exit.
            _statusReporter.ClearConnection(connection);
        }
    }

    private async Task OnConnectedAsync(HubConnection connection, Guid hostId, CancellationToken cancellationToken)
    {
        AgentHubLog.ConnectedToHub(_logger, hostId);
        // The connection is set before the report, because ReportAsync sends over it.
        _statusReporter.SetConnection(connection);
        await _statusReporter.ReportAsync(cancellationToken);
    }

    /// <summary>
    /// A fresh nonce, signed into an assertion with the host key, exchanged for an access token.
    /// </summary>
    private async Task<string> GetAccessTokenAsync(Guid hostId, IHostCredentials credentials, CancellationToken cancellationToken)
    {
        var nonce = await _api.GetNonceAsync(hostId, cancellationToken);
        string assertion;
        // The key is disposed right after signing; only the assertion string leaves this block.
        using (var signingKey = credentials.GetSigningKey())
        {
            assertion = _assertions.Create(hostId, _options.AssertionAudience, nonce, signingKey);
        }

        var token = await _api.GetTokenAsync(hostId, assertion, credentials.CertificateDerBase64, cancellationToken);
        return token.AccessToken;
    }
}
