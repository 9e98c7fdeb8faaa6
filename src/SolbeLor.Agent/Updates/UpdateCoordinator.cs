using System.Text.Json;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Updates;

/// <summary>
/// agent.update: download, verify and launch the package, then report the outcome to the hub.
/// </summary>
public sealed class UpdateCoordinator : IUpdateCoordinator
{
    public const string Succeeded = "Succeeded";
    public const string Failed = "Failed";

    private readonly IUpdateDownloader _downloader;
    private readonly IUpdatePackageVerifier _verifier;
    private readonly IInstallerLauncher _launcher;
    private readonly IAgentStatusReporter _reporter;

    public UpdateCoordinator(
        IUpdateDownloader downloader,
        IUpdatePackageVerifier verifier,
        IInstallerLauncher launcher,
        IAgentStatusReporter reporter)
    {
        _downloader = downloader ?? throw new ArgumentNullException(nameof(downloader));
        _verifier = verifier ?? throw new ArgumentNullException(nameof(verifier));
        _launcher = launcher ?? throw new ArgumentNullException(nameof(launcher));
        _reporter = reporter ?? throw new ArgumentNullException(nameof(reporter));
    }

    public async Task<AgentMethodResponse> UpdateAgentAsync(string payloadJson, CancellationToken cancellationToken)
    {
        string? error;
        try
        {
            var payload = JsonSerializer.Deserialize<UpdatePayload>(payloadJson, JsonSerializerOptions.Web)!;
            var packagePath = await _downloader.DownloadAsync(payload.Url, cancellationToken);
            var verification = await _verifier.VerifyAsync(packagePath, payload.Sha256, cancellationToken);
            error = verification.Succeeded ? _launcher.Launch(packagePath).Error : verification.Error;
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            error = ex.Message;
        }

        var outcome = error is null ? Succeeded : Failed;
        await _reporter.ReportUpdateOutcomeAsync(outcome, error, cancellationToken);
        return new AgentMethodResponse
        {
            Status = error is null ? AgentMethodStatus.Ok : AgentMethodStatus.Error,
            PayloadJson = JsonSerializer.Serialize(new { outcome, error }, JsonSerializerOptions.Web),
        };
    }

    private sealed record UpdatePayload(string Url, string Sha256);
}
