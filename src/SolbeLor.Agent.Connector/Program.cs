/*
 * Hosts the connector's gRPC service as a Windows service that listens on a local named pipe over
 * HTTP/2. Dependency injection registers the directory method handlers, a router, the Active
 * Directory service and a startup validator. Configuration is layered from JSON files and then the
 * registry. Logging goes to the console and to daily files. On Windows, startup permission checks
 * run after the app is built and before the gRPC service is mapped and started, so a failed check
 * stops the process before it accepts any calls.
 */
using SolbeLor.Agent.Connector;
using SolbeLor.Agent.Connector.Factories;
using SolbeLor.Agent.Connector.Features;
using SolbeLor.Agent.Connector.Ipc;
using SolbeLor.Agent.Connector.Services;
using SolbeLor.Agent.Connector.Utilities;
using Microsoft.AspNetCore.Server.Kestrel.Transport.NamedPipes;
using Serilog;

#pragma warning disable CA1416

public class Program
{
    private static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // When the process is started by the Windows service control manager it runs as a service
        // under this name; otherwise it runs as an ordinary console host.
        builder.Services.AddWindowsService(options =>
        {
            options.ServiceName = "SolbeLor Agent AD Connector";
        });
        builder.Services.AddTransient<PrincipalContextFactory>();

        // Each handler is registered under the same IMethodHandler interface, so resolving
        // IEnumerable<IMethodHandler> yields all ten singletons in this registration order.
        builder
            .Services.AddSingleton<IMethodHandler, SetPasswordHandler>()
            .AddSingleton<IMethodHandler, GetStatusHandler>()
            .AddSingleton<IMethodHandler, GetUserHandler>()
            .AddSingleton<IMethodHandler, GetUserAttributeHandler>()
            .AddSingleton<IMethodHandler, GetOrganizationalUnitsHandler>()
            .AddSingleton<IMethodHandler, FindUserAttributeHandler>()
            .AddSingleton<IMethodHandler, UnlockAccountHandler>()
            .AddSingleton<IMethodHandler, CreateUserHandler>()
            .AddSingleton<IMethodHandler, MoveUserHandler>()
            .AddSingleton<IMethodHandler, AddUserToGroupHandler>()
            .AddSingleton<MethodRouter>()
            .AddTransient<IActiveDirectoryService, ActiveDirectoryService>()
            .AddTransient<IStartupValidationService, StartupValidationService>();

        builder.Services.AddGrpc();

        if (OperatingSystem.IsWindows())
        {
            // The pipe endpoint is pinned to HTTP/2 because gRPC needs it and a pipe has no TLS
            // handshake to negotiate the protocol.
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.ListenNamedPipe(
                    "solbelor-connector",
                    listenOptions => listenOptions.Protocols = Microsoft
                        .AspNetCore
                        .Server
                        .Kestrel
                        .Core
                        .HttpProtocols
                        .Http2
                );
            });
        }

        if (OperatingSystem.IsWindows())
        {
            // One factory instance is shared by every pipe server stream the transport creates.
            var pipeStreamFactory = new ConnectorPipeStreamFactory();

            builder.Services.Configure<NamedPipeTransportOptions>(options =>
            {
                // The ACL is built once, when the options are configured, and applied to the pipe.
                options.PipeSecurity = CreatePipeSecurity();
                options.CreateNamedPipeServerStream = pipeStreamFactory.Create;
            });
        }

        // Later sources override earlier ones: the environment-specific file overrides
        // appsettings.json, and registry values come last.
        builder
            .Configuration.AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddJsonFile(
                $"appsettings.{builder.Environment.EnvironmentName}.json",
                optional: true,
                reloadOnChange: true
            )
            .AddRegistry();

        var logsPath = builder.Configuration["ConnectorLogsPath"];
        // When no path is configured, logs go to a logs folder beside the executable, and that
        // path is written back so later readers of ConnectorLogsPath see the same folder.
        if (string.IsNullOrWhiteSpace(logsPath))
        {
            logsPath = Path.Combine(AppContext.BaseDirectory, "logs");
            builder.Configuration["ConnectorLogsPath"] = logsPath;
        }

        // Files are named from log-.log with the date inserted, start anew each day or on reaching
        // the size limit, and only the newest seven are kept.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.Console()
            .WriteTo.File(
                Path.Combine(logsPath, "log-.log"),
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: 7
            )
            .CreateLogger();

        // Clearing the default providers routes all framework logging through Serilog only;
        // dispose false leaves the static Log.Logger alive after the host shuts down.
        builder.Logging.ClearProviders();
        builder.Logging.AddSerilog(Log.Logger, dispose: false);

        var app = builder.Build();

        // Registered after Build because the handler resolves its logger from app.Services, which
        // exists only now; the logger is resolved when an exception is raised.
        AppDomain.CurrentDomain.UnhandledException += (_, eventArgs) =>
        {
            var logger = app.Services.GetRequiredService<ILogger<Program>>();
            if (eventArgs.ExceptionObject is Exception ex)
            {
                ConnectorLog.UnhandledException(logger, ex);
            }
            else
            {
                ConnectorLog.UnhandledNonException(logger, eventArgs.ExceptionObject);
            }
        };

        // This runs before MapGrpcService and RunAsync, so the ApplicationException it can throw
        // ends Main before the pipe listens.
        ValidateStartupRequirements(app.Services);

        app.MapGrpcService<ConnectorService>();

        await app.RunAsync();
    }

    /// <summary>
    /// Does nothing off Windows. A scope is created so the transient validator and any dependencies
    /// it holds are disposed after the check; with &amp;&amp;, the file-system check is skipped
    /// once the registry check fails.
    /// </summary>
    internal static void ValidateStartupRequirements(IServiceProvider services)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        using var scope = services.CreateScope();
        var startupValidationService =
            scope.ServiceProvider.GetRequiredService<IStartupValidationService>();

        var hasValidPermissions =
            startupValidationService.ValidateRegistryPermissions()
            && startupValidationService.ValidateFileSystemPermissions();

        if (!hasValidPermissions)
        {
            throw new ApplicationException(
                "Startup validation failed. Required permissions are not satisfied."
            );
        }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    internal static System.IO.Pipes.PipeSecurity CreatePipeSecurity()
    {
        // Starts from an empty PipeSecurity, so the only entries are the allow rules added below.
        var pipeSecurity = new System.IO.Pipes.PipeSecurity();
        var systemSid = new System.Security.Principal.SecurityIdentifier(
            System.Security.Principal.WellKnownSidType.LocalSystemSid,
            null
        );

        pipeSecurity.AddAccessRule(
            new System.IO.Pipes.PipeAccessRule(
                systemSid,
                System.IO.Pipes.PipeAccessRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow
            )
        );

        // When the process already runs as LocalSystem, the current user equals systemSid and no
        // duplicate rule is added.
        using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
        if (identity.User is not null && identity.User != systemSid)
        {
            pipeSecurity.AddAccessRule(
                new System.IO.Pipes.PipeAccessRule(
                    identity.User,
                    System.IO.Pipes.PipeAccessRights.FullControl,
                    System.Security.AccessControl.AccessControlType.Allow
                )
            );
        }

        return pipeSecurity;
    }
}
