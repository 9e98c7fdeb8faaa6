using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace SolbeLor.Agent.ServiceAccount;

/// <summary>
/// Runs the connector service (Agent:ConnectorServiceName) as a given account, through the SCM and
/// LSA, and stops it again. Every outcome is a ServiceAccountAssignment, never an exception.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsServiceAccountManager : IServiceAccountManager
{
    private const string LogonRight = "SeServiceLogonRight";
    private const string AgentRegistryKey = @"SOFTWARE\SolbeLor\Agent";
    private const uint ServiceNoChange = 0xFFFFFFFF;
    private const uint ServiceAutoStart = 0x2;
    private const uint ServiceDemandStart = 0x3;
    private const uint ScManagerConnect = 0x1;
    private const uint ServiceQueryConfig = 0x1;
    private const uint ServiceChangeConfig = 0x2;
    private const uint PolicyCreateAccount = 0x10;
    private const uint PolicyLookupNames = 0x800;
    private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(60);

    private readonly AgentOptions _options;
    private readonly ILogger<WindowsServiceAccountManager> _logger;

    public WindowsServiceAccountManager(IOptions<AgentOptions> options, ILogger<WindowsServiceAccountManager> logger)
    {
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<ServiceAccountAssignment> AssignAsync(string accountName, CancellationToken cancellationToken) =>
        Task.Run(() => Assign(accountName), cancellationToken);

    public Task<ServiceAccountAssignment> StopAsync(CancellationToken cancellationToken) =>
        Task.Run(Stop, cancellationToken);

    private ServiceAccountAssignment Assign(string account)
    {
        var service = _options.ConnectorServiceName;
        try
        {
            var sid = string.Equals(account, "LocalSystem", StringComparison.OrdinalIgnoreCase)
                ? new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null)
                : (SecurityIdentifier)new NTAccount(account).Translate(typeof(SecurityIdentifier));
            GrantLogonRight(sid);
            ServiceAccountLog.LogonRightGranted(_logger, LogonRight);

            // Inconclusive for accounts that are not managed service accounts: the start is the proof.
            var status = NetQueryServiceAccount(null, account, 0, out var info);
            if (info != IntPtr.Zero) NetApiBufferFree(info);
            if (status != 0) ServiceAccountLog.ServiceAccountQueryInconclusive(_logger, account, status);

            ChangeStartType(service, ServiceAutoStart, account);
            ServiceAccountLog.ConnectorServiceReconfigured(_logger, service, account);

            GrantResourceAccess(sid);
        }
        catch (Exception ex)
        {
            ServiceAccountLog.ServiceAccountConfigurationFailed(_logger, ex);
            return ServiceAccountAssignment.Fail($"Configuring the connector service account failed: {ex.Message}");
        }

        try
        {
            using var controller = new ServiceController(service);
            if (controller.Status == ServiceControllerStatus.Running)
            {
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
            }

            controller.Start();
            controller.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
            ServiceAccountLog.ConnectorServiceRunning(_logger, service);
            return ServiceAccountAssignment.Ok();
        }
        catch (Exception ex)
        {
            ServiceAccountLog.ConnectorServiceStartFailed(_logger, service, ex);
            try
            {
                ChangeStartType(service, ServiceDemandStart, null);
                ServiceAccountLog.ConnectorRevertedToDemandStart(_logger, service);
            }
            catch (Exception revertFailure)
            {
                ServiceAccountLog.ConnectorRevertToDemandStartFailed(_logger, service, revertFailure);
            }

            return ServiceAccountAssignment.Fail($"Could not start connector service {service}: {ex.Message}");
        }
    }

    private ServiceAccountAssignment Stop()
    {
        var service = _options.ConnectorServiceName;
        try
        {
            using var controller = new ServiceController(service);
            if (controller.Status == ServiceControllerStatus.Stopped)
            {
                SetDemandStart(service);
                ServiceAccountLog.ConnectorServiceAlreadyStopped(_logger, service);
                return ServiceAccountAssignment.Ok();
            }

            controller.Stop();
            controller.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
        }
        catch (Exception ex)
        {
            ServiceAccountLog.ConnectorServiceStopFailed(_logger, service, ex);
            return ServiceAccountAssignment.Fail($"Could not stop connector service {service}: {ex.Message}");
        }

        SetDemandStart(service);
        ServiceAccountLog.ConnectorServiceStopped(_logger, service);
        return ServiceAccountAssignment.Ok();
    }

    private void SetDemandStart(string service)
    {
        try
        {
            ChangeStartType(service, ServiceDemandStart, null);
        }
        catch (Win32Exception ex)
        {
            ServiceAccountLog.ConnectorStartTypeChangeFailed(_logger, service, ex.NativeErrorCode, ex);
        }
    }

    /// <summary>
    /// Read on the agent's registry key and write on the connector's logs folder.
    /// </summary>
    private void GrantResourceAccess(SecurityIdentifier sid)
    {
        using (var key = Registry.LocalMachine.OpenSubKey(
                   AgentRegistryKey,
                   RegistryKeyPermissionCheck.ReadWriteSubTree,
                   RegistryRights.ReadKey | RegistryRights.ChangePermissions))
        {
            if (key is null)
            {
                ServiceAccountLog.AgentRegistryKeyNotFound(_logger, AgentRegistryKey);
            }
            else
            {
                var security = key.GetAccessControl();
                security.AddAccessRule(new RegistryAccessRule(
                    sid, RegistryRights.ReadKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                key.SetAccessControl(security);
            }
        }

        var logsPath = _options.ConnectorLogsPath;
        if (string.IsNullOrWhiteSpace(logsPath))
        {
            ServiceAccountLog.ConnectorLogsPathNotSet(_logger);
            return;
        }

        var logs = Directory.CreateDirectory(logsPath);
        var logsSecurity = logs.GetAccessControl();
        logsSecurity.AddAccessRule(new FileSystemAccessRule(
            sid,
            FileSystemRights.Modify,
            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
            PropagationFlags.None,
            AccessControlType.Allow));
        logs.SetAccessControl(logsSecurity);
        ServiceAccountLog.ConnectorResourceAccessGranted(_logger, logsPath);
    }

    private static void GrantLogonRight(SecurityIdentifier sid)
    {
        var attributes = new LsaObjectAttributes { Length = Marshal.SizeOf<LsaObjectAttributes>() };
        var status = LsaOpenPolicy(IntPtr.Zero, ref attributes, PolicyCreateAccount | PolicyLookupNames, out var policy);
        if (status != 0) throw new Win32Exception(LsaNtStatusToWinError(status));
        try
        {
            var sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);
            var rights = new[]
            {
                new LsaUnicodeString
                {
                    Buffer = LogonRight,
                    Length = (ushort)(LogonRight.Length * 2),
                    MaximumLength = (ushort)((LogonRight.Length + 1) * 2),
                },
            };
            status = LsaAddAccountRights(policy, sidBytes, rights, 1);
            if (status != 0) throw new Win32Exception(LsaNtStatusToWinError(status));
        }
        finally
        {
            LsaClose(policy);
        }
    }

    /// <summary>
    /// Sets the service's start type and, when an account is given, the account it runs as.
    /// </summary>
    private static void ChangeStartType(string service, uint startType, string? account)
    {
        using var manager = OpenSCManager(null, null, ScManagerConnect);
        if (manager.IsInvalid) throw new Win32Exception();
        using var handle = OpenService(manager, service, ServiceQueryConfig | ServiceChangeConfig);
        if (handle.IsInvalid) throw new Win32Exception();
        if (!ChangeServiceConfig(handle, ServiceNoChange, startType, ServiceNoChange, null, null, IntPtr.Zero, null, account, null, null))
            throw new Win32Exception();
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct LsaObjectAttributes
    {
        public int Length;
        public IntPtr RootDirectory;
        public IntPtr ObjectName;
        public uint Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct LsaUnicodeString
    {
        public ushort Length;
        public ushort MaximumLength;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Buffer;
    }

    private sealed class SafeServiceHandle() : SafeHandleZeroOrMinusOneIsInvalid(true)
    {
        protected override bool ReleaseHandle() => CloseServiceHandle(handle);
    }

    [DllImport("advapi32.dll")]
    private static extern uint LsaOpenPolicy(IntPtr systemName, ref LsaObjectAttributes attributes, uint access, out IntPtr policy);

    [DllImport("advapi32.dll")]
    private static extern uint LsaAddAccountRights(IntPtr policy, byte[] accountSid, LsaUnicodeString[] rights, uint count);

    [DllImport("advapi32.dll")]
    private static extern uint LsaClose(IntPtr policy);

    [DllImport("advapi32.dll")]
    private static extern int LsaNtStatusToWinError(uint status);

    [DllImport("logoncli.dll", CharSet = CharSet.Unicode)]
    private static extern uint NetQueryServiceAccount(string? serverName, string accountName, uint infoLevel, out IntPtr buffer);

    [DllImport("netapi32.dll")]
    private static extern uint NetApiBufferFree(IntPtr buffer);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeServiceHandle OpenSCManager(string? machineName, string? databaseName, uint access);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeServiceHandle OpenService(SafeServiceHandle manager, string serviceName, uint access);

    [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool ChangeServiceConfig(
        SafeServiceHandle service,
        uint serviceType,
        uint startType,
        uint errorControl,
        string? binaryPathName,
        string? loadOrderGroup,
        IntPtr tagId,
        string? dependencies,
        string? serviceStartName,
        string? password,
        string? displayName);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool CloseServiceHandle(IntPtr handle);
}
