using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using SolbeLor.Agent.Contracts;
using SolbeLor.Agent.Testing;

namespace SolbeLor.Agent.Tests;

/// <summary>
/// The management API stand-in on a loopback port, a connector on a pipe of its own, and an agent
/// enrolled with the one and connected to both, each started as its Program.cs builds it; and a
/// loopback server of update packages.
/// </summary>
public sealed class AgentFixture : IAsyncLifetime
{
    public const string EnrollmentToken = "test-enrollment-token";
    public const long MaxPackageSizeBytes = 4096;

    private readonly string _folder = Directory.CreateTempSubdirectory("agent-tests-").FullName;
    private readonly HttpClient _http = new();

    public string ConnectorPipe { get; } = $"solbelor-connector-test-{Guid.NewGuid():N}";
    public string ApiBaseUrl { get; private set; } = string.Empty;
    public RunningProgram Api { get; private set; } = null!;
    public RunningProgram Connector { get; private set; } = null!;
    public RunningProgram Agent { get; private set; } = null!;
    public Guid HostId { get; private set; }
    public PackageServer Packages { get; } = new();

    public async Task InitializeAsync()
    {
        Api = RunningProgram.Start(Path.Combine("stubs", "ManagementApi"), "ManagementApi", new Dictionary<string, string>
        {
            ["ASPNETCORE_ENVIRONMENT"] = "Test",
            ["ASPNETCORE_URLS"] = "http://127.0.0.1:0",
            ["ManagementApi__EnrollmentToken"] = EnrollmentToken,
        });
        const string listening = "Now listening on: ";
        await Api.WaitForOutputAsync(listening);
        var line = Api.Output.Split('\n').First(l => l.Contains(listening));
        ApiBaseUrl = line[(line.IndexOf(listening) + listening.Length)..].Trim();

        Connector = RunningProgram.StartConnector(ConnectorPipe, _folder);
        await Connector.WaitForOutputAsync("Now listening on");
        HostId = await EnrollAsync();
        Agent = StartAgent(HostId, ConnectorPipe);
        await Agent.WaitForOutputAsync("Connected to agent hub");
        // The agent reports its status after it logs the connect: wait until the stand-in holds it.
        await Api.WaitForOutputAsync($"Host {HostId} reported");
    }

    /// <summary>
    /// Runs the agent with the test settings, and these on top.
    /// </summary>
    public RunningProgram RunAgent(IDictionary<string, string> settings, params string[] args)
    {
        var environment = new Dictionary<string, string>
        {
            ["DOTNET_ENVIRONMENT"] = "Test",
            ["Agent__ApiBaseUrl"] = ApiBaseUrl,
            ["Agent__StagingPath"] = Path.Combine(_folder, "staging"),
            ["Agent__MaxPackageSizeBytes"] = MaxPackageSizeBytes.ToString(),
        };
        foreach (var (name, value) in settings) environment[name] = value;
        return RunningProgram.Start(Path.Combine("src", "SolbeLor.Agent"), "SolbeLor.Agent", environment, args);
    }

    public async Task<Guid> EnrollAsync()
    {
        await using var enroll = RunAgent(new Dictionary<string, string>(), "enroll", "--token", EnrollmentToken);
        Assert.True(await enroll.WaitForExitAsync() == 0, enroll.Output);
        var line = enroll.Output.Split('\n').Single(l => l.StartsWith("Enrolled as host "));
        return Guid.Parse(line.Split(' ')[3]);
    }

    public RunningProgram StartAgent(Guid hostId, string connectorPipe) => RunAgent(new Dictionary<string, string>
    {
        ["Agent__HostId"] = hostId.ToString(),
        ["Agent__ConnectorPipeName"] = connectorPipe,
    });

    /// <summary>
    /// A person's method call through the stand-in to the host's agent.
    /// </summary>
    public async Task<AgentMethodResponse> InvokeAsync(Guid hostId, string method, string payloadJson)
    {
        using var response = await _http.PostAsync($"{ApiBaseUrl}/hosts/{hostId}/methods/{method}", new StringContent(payloadJson));
        Assert.True(response.IsSuccessStatusCode, $"{method}: {(int)response.StatusCode}");
        return (await response.Content.ReadFromJsonAsync<AgentMethodResponse>())!;
    }

    public Task<AgentStatusReport?> GetStatusAsync(Guid hostId) =>
        _http.GetFromJsonAsync<AgentStatusReport>($"{ApiBaseUrl}/hosts/{hostId}/status");

    public async Task DisposeAsync()
    {
        await Agent.DisposeAsync();
        await Connector.DisposeAsync();
        await Api.DisposeAsync();
        Packages.Dispose();
        _http.Dispose();
        Directory.Delete(_folder, recursive: true);
    }
}

/// <summary>
/// Serves a package under the size cap at /package.msi and one over it at /large.msi, the latter
/// without a length at /large-unsized.msi.
/// </summary>
public sealed class PackageServer : IDisposable
{
    public static readonly byte[] Package = RandomNumberGenerator.GetBytes(2000);
    private static readonly byte[] Large = RandomNumberGenerator.GetBytes(3 * (int)AgentFixture.MaxPackageSizeBytes);

    private readonly HttpListener _listener = new();

    public PackageServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = ServeAsync();
    }

    public string Url { get; }

    public static string Sha256 => Convert.ToHexString(SHA256.HashData(Package));

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            var path = context.Request.Url!.AbsolutePath;
            var body = path.StartsWith("/large") ? Large : Package;
            if (path.Contains("unsized")) context.Response.SendChunked = true;
            else context.Response.ContentLength64 = body.Length;
            try
            {
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException or IOException)
            {
                // The agent hung up on a package over its cap.
            }
        }
    }
}
