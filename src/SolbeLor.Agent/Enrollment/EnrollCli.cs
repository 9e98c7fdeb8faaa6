using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SolbeLor.Agent.Configuration;
using SolbeLor.Agent.Credentials;
using SolbeLor.Agent.Http;

namespace SolbeLor.Agent.Enrollment;

/// <summary>
/// <c>enroll --token &lt;enrollment-token&gt; [--force]</c>: issues a new host credential, enrolls its
/// certificate with the management API and saves the host id and thumbprint.
/// </summary>
public static class EnrollCli
{
    private const string Usage = "Usage: enroll --token <enrollment-token> [--force]";

    public static async Task<int> RunAsync(string[] args)
    {
        string? token = null;
        var force = false;
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                // A --token with no value after it falls to the default branch and prints usage.
                // If --token is given twice, the last value wins.
                case "--token" when i + 1 < args.Length:
                    token = args[++i];
                    break;
                case "--force":
                    force = true;
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    // Exit codes: 2 for bad usage, 1 for configuration or enrollment failure, 0
                    // for success.
                    return 2;
            }
        }

        if (string.IsNullOrWhiteSpace(token))
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        using var host = BuildHost();
        var options = host.Services.GetRequiredService<IOptions<AgentOptions>>().Value;
        var logger = host.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(EnrollCli).FullName!);
        // Checked before anything is issued, so a bad URL leaves the existing key and certificate
        // in place.
        if (!Uri.TryCreate(options.ApiBaseUrl, UriKind.Absolute, out _))
        {
            AgentHubLog.ApiBaseUrlNotConfigured(logger);
            Console.Error.WriteLine("Enrollment failed: Agent:ApiBaseUrl is not configured.");
            return 1;
        }

        // Without --force an enrolled host is left alone, since issuing a new credential replaces
        // its certificate and key.
        if (options.HostId is { } enrolledAs && !force)
        {
            Console.Error.WriteLine($"This machine is already enrolled as host {enrolledAs}; run enroll with --force to enroll it again.");
            return 1;
        }

        try
        {
            // IssueNew runs before the API call. If enrollment then fails, on Windows the previous
            // certificate and key are already deleted.
            var credentials = host.Services.GetRequiredService<IHostCredentialProvider>().IssueNew();
            var api = host.Services.GetRequiredService<AgentApiClient>();
            // With no cancellation source, only the 15-second client timeout bounds this call.
            var hostId = await api.EnrollAsync(token, credentials.CertificateDerBase64, CancellationToken.None);

            var hostState = host.Services.GetRequiredService<IHostStateStore>();
            // The host id and thumbprint are saved only after the API has accepted the
            // certificate.
            hostState.SaveHostId(hostId);
            hostState.SaveCertThumbprint(credentials.Thumbprint);
            Console.WriteLine($"Enrolled as host {hostId} with certificate {credentials.Thumbprint}.");
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"Enrollment failed: {ex.Message}");
            return 1;
        }
    }

    /// <summary>
    /// The service's settings and per-OS credential and state classes, without its worker.
    /// </summary>
    private static IHost BuildHost()
    {
        var builder = Host.CreateApplicationBuilder();
        // Later sources override earlier ones, so values from AddAgentRegistry win over both
        // appsettings files.
        builder.Configuration
               .AddJsonFile("appsettings.json", optional: true)
               .AddJsonFile($"appsettings.{builder.Environment.EnvironmentName}.json", optional: true)
               .AddAgentRegistry();
        builder.Services.Configure<AgentOptions>(builder.Configuration.GetSection(AgentOptions.SectionName));
        // Off Windows the credential and host state live only in memory, so an enrollment lasts
        // only as long as this process.
        if (OperatingSystem.IsWindows())
        {
            builder.Services.AddSingleton<IHostCredentialProvider, WindowsHostCredentialProvider>();
            builder.Services.AddSingleton<IHostStateStore, WindowsHostStateStore>();
        }
        else
        {
            builder.Services.AddSingleton<IHostCredentialProvider, EphemeralHostCredentialProvider>();
            builder.Services.AddSingleton<IHostStateStore, InMemoryHostStateStore>();
        }

        builder.Services.AddHttpClient<AgentApiClient>((sp, client) =>
        {
            client.BaseAddress = new Uri(sp.GetRequiredService<IOptions<AgentOptions>>().Value.ApiBaseUrl);
            client.Timeout = TimeSpan.FromSeconds(15);
        });
        return builder.Build();
    }
}
