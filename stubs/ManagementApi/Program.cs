// Stand-in, not part of the product: the management API that the agent enrolls with, signs in to
// and takes its work from, held in memory. It enrolls hosts that present the enrollment token
// from its settings, checks each host-key assertion against the certificate sent with it, issues
// access tokens that expire, and keeps the agent hub at /hubs/agent. A person drives it through
// POST hosts/{hostId}/methods/{method} and GET hosts/{hostId}/status.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.SignalR;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using SolbeLor.Agent.Contracts;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Services.AddSingleton<HostRegistry>();
var settings = builder.Configuration.GetSection("ManagementApi");
var app = builder.Build();
var hosts = app.Services.GetRequiredService<HostRegistry>();

app.MapPost("api/agents/enroll", async (HttpRequest request) =>
{
    var expected = Encoding.UTF8.GetBytes("Bearer " + settings["EnrollmentToken"]);
    var presented = Encoding.UTF8.GetBytes(request.Headers.Authorization.ToString());
    if (string.IsNullOrEmpty(settings["EnrollmentToken"]) || !CryptographicOperations.FixedTimeEquals(expected, presented))
        return Results.Unauthorized();
    var certificate = await ReadCertificateAsync(request);
    if (certificate is null) return Results.BadRequest();
    var hostId = Guid.NewGuid();
    hosts.Hosts[hostId] = new HostRecord { Certificate = certificate };
    app.Logger.LogInformation("Enrolled host {HostId} with certificate {Thumbprint}", hostId, certificate.Thumbprint);
    return Results.Ok(new { hostId });
});

app.MapGet("api/agents/{hostId:guid}/nonce", (Guid hostId) =>
{
    if (!hosts.Hosts.TryGetValue(hostId, out var host)) return Results.NotFound();
    var nonce = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
    lock (host) host.LatestNonce = nonce;
    return Results.Ok(new AgentNonceResponse(nonce));
});

app.MapPost("api/agents/{hostId:guid}/token", async (Guid hostId, HttpRequest request) =>
{
    var authorization = request.Headers.Authorization.ToString();
    const string scheme = "AgentAssertion ";
    var certificate = await ReadCertificateAsync(request);
    if (!hosts.Hosts.TryGetValue(hostId, out var host) || certificate?.GetECDsaPublicKey() is not { } publicKey
        || !authorization.StartsWith(scheme, StringComparison.Ordinal))
        return Results.Unauthorized();

    var validation = await new JsonWebTokenHandler().ValidateTokenAsync(authorization[scheme.Length..], new TokenValidationParameters
    {
        ValidAudience = settings["AssertionAudience"],
        ValidIssuer = hostId.ToString(),
        IssuerSigningKey = new ECDsaSecurityKey(publicKey),
        ValidAlgorithms = [SecurityAlgorithms.EcdsaSha256],
        RequireExpirationTime = true,
        ClockSkew = TimeSpan.FromSeconds(30),
    });
    if (!validation.IsValid || Claim(validation, "sub") != hostId.ToString())
        return Results.Unauthorized();
    lock (host)
    {
        // The latest nonce issued to the host counts once.
        if (host.LatestNonce is null || Claim(validation, "nonce") != host.LatestNonce)
            return Results.Unauthorized();
        host.LatestNonce = null;
    }

    var lifetime = settings.GetValue("AccessTokenLifetimeSeconds", 300);
    var accessToken = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
    hosts.AccessTokens[accessToken] = (hostId, DateTime.UtcNow.AddSeconds(lifetime));
    return Results.Ok(new AgentTokenResponse(accessToken, lifetime));
});

// Only a live access token reaches the hub; the host id becomes the connection's user.
app.UseWhen(context => context.Request.Path.StartsWithSegments("/hubs/agent"), hub => hub.Use(async (context, next) =>
{
    var bearer = context.Request.Headers.Authorization.ToString();
    var token = bearer.StartsWith("Bearer ", StringComparison.Ordinal) ? bearer[7..] : context.Request.Query["access_token"].ToString();
    if (!hosts.AccessTokens.TryGetValue(token, out var grant) || grant.Expires < DateTime.UtcNow)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }

    context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, grant.HostId.ToString())], "AgentAccessToken"));
    await next(context);
}));
app.MapHub<AgentHub>("/hubs/agent");

app.MapPost("hosts/{hostId:guid}/methods/{method}", async (Guid hostId, string method, HttpRequest request, IHubContext<AgentHub> hub) =>
{
    if (!hosts.Hosts.TryGetValue(hostId, out var host) || host.ConnectionId is not { } connectionId)
        return Results.NotFound();
    var payloadJson = await new StreamReader(request.Body).ReadToEndAsync();
    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(settings.GetValue("MethodTimeoutSeconds", 60)));
    var response = await hub.Clients.Client(connectionId).InvokeAsync<AgentMethodResponse>("InvokeMethod", method, payloadJson, timeout.Token);
    return Results.Ok(response);
});

app.MapGet("hosts/{hostId:guid}/status", (Guid hostId) =>
    hosts.Hosts.TryGetValue(hostId, out var host) && host.LastStatus is { } status ? Results.Ok(status) : Results.NotFound());

app.Run();

static async Task<X509Certificate2?> ReadCertificateAsync(HttpRequest request)
{
    try
    {
        var body = await request.ReadFromJsonAsync<CertificateBody>();
        return X509CertificateLoader.LoadCertificate(Convert.FromBase64String(body!.Certificate));
    }
    catch (Exception)
    {
        return null;
    }
}

static string? Claim(TokenValidationResult validation, string name) =>
    validation.Claims.TryGetValue(name, out var value) ? value as string : null;

internal sealed record CertificateBody(string Certificate);

internal sealed class HostRecord
{
    public required X509Certificate2 Certificate { get; init; }
    public string? LatestNonce { get; set; }
    public string? ConnectionId { get; set; }
    public AgentStatusReport? LastStatus { get; set; }
}

internal sealed class HostRegistry
{
    public ConcurrentDictionary<Guid, HostRecord> Hosts { get; } = new();
    public ConcurrentDictionary<string, (Guid HostId, DateTime Expires)> AccessTokens { get; } = new();
}

internal sealed class AgentHub(HostRegistry hosts, ILogger<AgentHub> logger) : Hub
{
    private HostRecord Host => hosts.Hosts[Guid.Parse(Context.UserIdentifier!)];

    public override Task OnConnectedAsync()
    {
        Host.ConnectionId = Context.ConnectionId;
        logger.LogInformation("Host {HostId} connected", Context.UserIdentifier);
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        if (Host.ConnectionId == Context.ConnectionId) Host.ConnectionId = null;
        return Task.CompletedTask;
    }

    public void ReportStatus(AgentStatusReport report)
    {
        Host.LastStatus = report;
        logger.LogInformation("Host {HostId} reported {Report}", Context.UserIdentifier, report);
    }
}
