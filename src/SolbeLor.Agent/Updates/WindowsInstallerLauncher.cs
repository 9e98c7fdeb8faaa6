using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace SolbeLor.Agent.Updates;

/// <summary>
/// Starts msiexec.exe from the system folder, without a shell, to install the package quietly.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsInstallerLauncher : IInstallerLauncher
{
    public UpdateApplyResult Launch(string installerPath)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "msiexec.exe"))
            {
                Arguments = $"/i \"{installerPath}\" /qn /norestart",
                UseShellExecute = false,
            });
            return process is null ? UpdateApplyResult.Fail("msiexec.exe did not start.") : UpdateApplyResult.Ok();
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            return UpdateApplyResult.Fail($"msiexec.exe could not start: {ex.Message}");
        }
    }
}
