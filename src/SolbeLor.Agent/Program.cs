using SolbeLor.Agent;
using SolbeLor.Agent.Configuration;
using SolbeLor.Agent.Connector;
using SolbeLor.Agent.Http;
using SolbeLor.Agent.Credentials;
using SolbeLor.Agent.Enrollment;
using SolbeLor.Agent.Ipc;
using SolbeLor.Agent.Methods;
using SolbeLor.Agent.ServiceAccount;
using SolbeLor.Agent.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;

// The "enroll" verb runs the enrollment CLI and exits before any host is built. The length check
// keeps args[0] in range, and args[1..] passes on only the arguments after the verb.
if (args.Length >= 1 && string.Equals(args[0], "enroll", StringComparison.OrdinalIgnoreCase))
    return await EnrollCli.RunAsync(args[1..]);

var builder = Host.CreateApplicationBuilder(args);

// Central host identity/state store: registry-backed on Windows (survives reinstall + update),
// with the local config files as a no-clobber fallback. Later sources override earlier ones.
builder.Configuration
       .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
       .AddJsonFile($"appsettings.{builder.Environment.EnvironmentName}.json", optional: true, reloadOnChange: true)
       .AddAgentRegistry();

builder.Services.AddWindowsService(options => options.ServiceName = "SolbeLor Agent");

// ValidateOnStart makes the host fail at startup when the URL is invalid. The empty default fails
// Uri.TryCreate, so an unconfigured install never starts.
builder.Services.AddOptions<AgentOptions>()
       .Bind(builder.Configuration.GetSection(AgentOptions.SectionName))
       .Validate(o => Uri.TryCreate(o.ApiBaseUrl, UriKind.Absolute, out var u)
                      && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps),
                 "AgentOptions.ApiBaseUrl must be a valid absolute http(s) URL (set it via the installer's APIURL input).")
       .ValidateOnStart();

// Off Windows every service gets a fallback: host state is in-memory and lost on restart, and
// connector, service-account and update operations are unsupported.
if (OperatingSystem.IsWindows())
{
    builder.Services.AddSingleton<IHostCredentialProvider, WindowsHostCredentialProvider>();
    builder.Services.AddSingleton<IHostStateStore, WindowsHostStateStore>();
    builder.Services.AddSingleton<IConnectorIdentityVerifier, WindowsConnectorIdentityVerifier>();
    // Real, deploy-on-demand connector (no install-time task, no Program Files upgrade race):
    // dormant until a connector.deploy job installs + starts the AD Connector service.
    builder.Services.AddSingleton<IConnectorStateProvider, WindowsConnectorServiceStateProvider>();
    // Real provisioning + lifecycle of the customer's connector service logon
    // account, Windows SCM-backed.
    builder.Services.AddSingleton<IServiceAccountManager, WindowsServiceAccountManager>();
    // Real agent self-update verification (verified-execution boundary):
    // Authenticode (Microsoft Trust Provider) + pinned signer subject +
    // AppLocker-compatible installer launch.
    builder.Services.AddSingleton<IAuthenticodeVerifier, WindowsAuthenticodeVerifier>();
    builder.Services.AddSingleton<IInstallerLauncher, WindowsInstallerLauncher>();
}
else
{
    builder.Services.AddSingleton<IHostCredentialProvider, EphemeralHostCredentialProvider>();
    builder.Services.AddSingleton<IHostStateStore, InMemoryHostStateStore>();
    builder.Services.AddSingleton<IConnectorIdentityVerifier, NoOpConnectorIdentityVerifier>();
    builder.Services.AddSingleton<IConnectorStateProvider, UnconfiguredConnectorStateProvider>();
    builder.Services.AddSingleton<IServiceAccountManager, UnsupportedServiceAccountManager>();
    builder.Services.AddSingleton<IAuthenticodeVerifier, UnsupportedAuthenticodeVerifier>();
    builder.Services.AddSingleton<IInstallerLauncher, UnsupportedInstallerLauncher>();
}

// Caches the client assertion only while the persisted nonce is unchanged, binding it to the
// machine-held host key so a leaked token can't quietly outlive its nonce (an enroll also rotates the key).
builder.Services.AddSingleton<SolbeLor.Agent.Authentication.AgentClientAssertionFactory>();

builder.Services.AddSingleton<ILifecycleMethodHandler, LifecycleMethodHandler>();
builder.Services.AddSingleton<IConnectorClient, NamedPipeConnectorClient>();
builder.Services.AddSingleton<AgentMethodRouter>();
builder.Services.AddSingleton<IAgentStatusReporter, HubStatusReporter>();
builder.Services.AddSingleton<IUpdatePackageVerifier, UpdatePackageVerifier>();
builder.Services.AddHttpClient<IUpdateDownloader, UpdateDownloader>();
builder.Services.AddSingleton<IUpdateCoordinator, UpdateCoordinator>();
builder.Services.AddHttpClient<AgentApiClient>((sp, client) =>
{
    var options = sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<AgentOptions>>().Value;
    // BaseAddress stays unset when the URL is blank. Each request times out after 15 seconds.
    if (!string.IsNullOrWhiteSpace(options.ApiBaseUrl))
        client.BaseAddress = new Uri(options.ApiBaseUrl);
    client.Timeout = TimeSpan.FromSeconds(15);
});
builder.Services.AddHostedService<AgentWorker>();

// Log files go under the executable's logs folder and roll daily, e.g. agent-20250101.log. Each
// file is capped at 1024*1024*1024 = 1,073,741,824 bytes and only the newest 7 are kept. shared
// lets several processes write the same file.
Log.Logger = new LoggerConfiguration()
              .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
              .WriteTo.File(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "agent-.log"),
                            rollingInterval: RollingInterval.Day,
                            fileSizeLimitBytes: 1024L * 1024 * 1024,
                            retainedFileCountLimit: 7,
                            shared: true)
        .CreateLogger();

// This removes the default providers so every log goes through Serilog only.
builder.Logging.ClearProviders();
// With dispose false, the logging factory does not dispose the static Log.Logger.
builder.Logging.AddSerilog(Log.Logger, dispose: false);

var host = builder.Build();

// Wire *global* exception capture now that the logger is the file/Serilog sink: a service
// has no console, and an unobserved/fatal exception would otherwise disappear silently.
AppDomain.CurrentDomain.UnhandledException += (_, eventArgs) =>
{
    // The logger is resolved inside the handler, so it comes from the built host when the
    // exception is raised.
    var logger = host.Services.GetRequiredService<Microsoft.Extensions.Logging.ILogger<Program>>();
    if (eventArgs.ExceptionObject is Exception ex)
        AgentHostLog.UnhandledException(logger, ex);
    else
        AgentHostLog.UnhandledNonException(logger, eventArgs.ExceptionObject);
};

await host.RunAsync();
// The exit code is 0 once the host has shut down normally.
return 0;
