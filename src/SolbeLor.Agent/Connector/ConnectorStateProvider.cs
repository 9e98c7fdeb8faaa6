/*
 * Reports whether the connector service is configured, running or stopped. The unconfigured
 * provider always answers NotConfigured. The Windows provider first checks the configured
 * connector account, then reads the service status from the Service Control Manager. Each
 * exception is turned into a state rather than rethrown.
 */
using System.ComponentModel;
using System.Runtime.Versioning;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace SolbeLor.Agent.Connector;

/// <summary>Always not configured.</summary>
public sealed class UnconfiguredConnectorStateProvider : IConnectorStateProvider
{
    /// <inheritdoc />
    public ConnectorServiceState GetState() => ConnectorServiceState.NotConfigured;
}

/// <summary>Queries the Windows Service Control Manager for the connector service.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsConnectorServiceStateProvider : IConnectorStateProvider
{
    /// <summary>
    /// Win32 native error code that is matched against the Win32Exception wrapped inside the
    /// InvalidOperationException, to tell a missing service apart from other failures.
    /// </summary>
    private const int ErrorServiceDoesNotExist = 1060;

    private readonly IOptions<AgentOptions> _options;
    private readonly ILogger<WindowsConnectorServiceStateProvider> _logger;

    public WindowsConnectorServiceStateProvider(
        IOptions<AgentOptions> options,
        ILogger<WindowsConnectorServiceStateProvider> logger)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public ConnectorServiceState GetState()
    {
        var options = _options.Value;
        // A blank or whitespace account returns NotConfigured without contacting the SCM, even if
        // the named service exists.
        if (string.IsNullOrWhiteSpace(options.ConnectorAccount))
        {
            return ConnectorServiceState.NotConfigured;
        }

        try
        {
            // The status is read inside the try block, so a missing service or an SCM failure
            // surfaces here and is mapped by the catch clauses below.
            using var controller = new ServiceController(options.ConnectorServiceName);
            var status = controller.Status;
            // Pending start and continue count as Running. Every other status counts as Stopped,
            // so a Paused or StopPending service reports Stopped.
            return status is ServiceControllerStatus.Running
                or ServiceControllerStatus.StartPending
                or ServiceControllerStatus.ContinuePending
                ? ConnectorServiceState.Running
                : ConnectorServiceState.Stopped;
        }
        catch (InvalidOperationException ex) when (ex.InnerException is Win32Exception { NativeErrorCode: ErrorServiceDoesNotExist })
        {
            // The service does not exist (SCM reports not-found).
            ConnectorStateLog.ConnectorServiceNotFound(_logger, options.ConnectorServiceName, ex);
            // The filtered catch must stay ahead of the general one, or a missing service would be
            // reported as Stopped instead of NotConfigured.
            return ConnectorServiceState.NotConfigured;
        }
        catch (Exception ex)
        {
            // SCM unavailable / access denied: neither running nor confirmed present.
            ConnectorStateLog.ConnectorServiceStateQueryFailed(_logger, options.ConnectorServiceName, ex);
            // Stopped is a conservative answer here, so callers never see Running unless the
            // status was actually read.
            return ConnectorServiceState.Stopped;
        }
    }
}
