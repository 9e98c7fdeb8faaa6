using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32.SafeHandles;

namespace SolbeLor.Agent.Ipc;

/// <summary>
/// The pipe's server process must run as LocalSystem, or as Agent:ConnectorAccount where one is
/// set; otherwise the pipe is refused.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsConnectorIdentityVerifier : IConnectorIdentityVerifier
{
    private const uint ProcessQueryLimitedInformation = 0x1000;
    private const uint TokenQuery = 0x0008;

    private readonly AgentOptions _options;
    private readonly ILogger<WindowsConnectorIdentityVerifier> _logger;

    public WindowsConnectorIdentityVerifier(IOptions<AgentOptions> options, ILogger<WindowsConnectorIdentityVerifier> logger)
    {
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Verify(NamedPipeClientStream pipe)
    {
        if (!GetNamedPipeServerProcessId(pipe.SafePipeHandle, out var pid))
            throw new Win32Exception(Marshal.GetLastWin32Error());

        using var process = OpenProcess(ProcessQueryLimitedInformation, false, pid);
        if (process.IsInvalid || !OpenProcessToken(process, TokenQuery, out var token))
            throw new Win32Exception(Marshal.GetLastWin32Error());

        using (token)
        using (var identity = new WindowsIdentity(token.DangerousGetHandle()))
        {
            var server = identity.User ?? throw new UnauthorizedAccessException($"Connector pipe server pid {pid} has no user.");
            var allowed = server.IsWellKnown(WellKnownSidType.LocalSystemSid)
                          || (!string.IsNullOrWhiteSpace(_options.ConnectorAccount)
                              && server == new NTAccount(_options.ConnectorAccount).Translate(typeof(SecurityIdentifier)));
            var account = server.Translate(typeof(NTAccount)).Value;
            if (!allowed)
                throw new UnauthorizedAccessException($"Connector pipe server pid {pid} runs as {account}, not as LocalSystem or the connector account.");

            ConnectorIpcLog.ConnectorPipeIdentityVerified(_logger, pid, account);
        }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint serverProcessId);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern SafeProcessHandle OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(SafeProcessHandle process, uint desiredAccess, out SafeAccessTokenHandle token);
}
