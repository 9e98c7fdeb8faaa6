using System.IO.Pipes;
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Ipc;

/// <summary>Off Windows a pipe has no server process identity to check.</summary>
public sealed class NoOpConnectorIdentityVerifier : IConnectorIdentityVerifier
{
    private readonly ILogger<NoOpConnectorIdentityVerifier> _logger;

    public NoOpConnectorIdentityVerifier(ILogger<NoOpConnectorIdentityVerifier> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Verify(NamedPipeClientStream pipe) => ConnectorIpcLog.ConnectorPipeIdentityVerificationSkipped(_logger);
}
