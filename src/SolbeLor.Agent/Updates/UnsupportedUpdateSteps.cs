namespace SolbeLor.Agent.Updates;

/// <summary>Off Windows: no Authenticode check, so no update passes verification.</summary>
public sealed class UnsupportedAuthenticodeVerifier : IAuthenticodeVerifier
{
    public string? Verify(string filePath) => "Authenticode verification is only supported on Windows hosts.";
}

/// <summary>Off Windows: the MSI installer cannot run.</summary>
public sealed class UnsupportedInstallerLauncher : IInstallerLauncher
{
    public UpdateApplyResult Launch(string installerPath) =>
        UpdateApplyResult.Fail("Launching the MSI installer (msiexec) is only supported on Windows hosts.");
}
