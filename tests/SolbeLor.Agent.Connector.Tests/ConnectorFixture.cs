/*
 * Starts the connector process, waits for Kestrel's "Now listening on" line, and then builds a
 * gRPC channel whose every HTTP/2 connection is a fresh client stream on the fixture's own pipe.
 * xUnit runs InitializeAsync before any test uses InvokeAsync or InvokeOkAsync. DisposeAsync stops
 * the process before it deletes the temporary folder.
 */
using System.IO.Pipes;
using System.Text.Json;
using Google.Protobuf;
using Grpc.Net.Client;
using SolbeLor.Agent.Connector.Ipc;
using SolbeLor.Agent.Contracts;
using SolbeLor.Agent.Testing;

namespace SolbeLor.Agent.Connector.Tests;

/// <summary>
/// The connector as its Program.cs builds it, on a pipe of its own and a temporary copy of the
/// directory seed, with a gRPC client over that pipe.
/// </summary>
public sealed class ConnectorFixture : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("connector-tests-").FullName;
    private readonly string _pipeName = $"solbelor-connector-test-{Guid.NewGuid():N}";
    private GrpcChannel? _channel;

    public RunningProgram Connector { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Connector = RunningProgram.StartConnector(_pipeName, _folder);
        // Waiting for this line means the pipe is listened on before any test calls in; if the
        // line never comes, WaitForOutputAsync throws after 30 seconds with the program's output.
        await Connector.WaitForOutputAsync("Now listening on");

        // The address is nominal: ConnectCallback hands the handler a pipe stream instead of a
        // socket. On Unix, .NET opens that pipe as the socket CoreFxPipe_<name> in the temp
        // folder, which is the Kestrel endpoint that RunningProgram.StartConnector sets.
        _channel = GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions
        {
            HttpHandler = new SocketsHttpHandler
            {
                ConnectCallback = async (_, cancellationToken) =>
                {
                    var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    await pipe.ConnectAsync(cancellationToken);
                    return pipe;
                },
            },
        });
    }

    public async Task<AgentMethodResponse> InvokeAsync(string method, string payloadJson)
    {
        var client = new Ipc.Connector.ConnectorClient(_channel);
        var reply = await client.InvokeAsync(new InvokeRequest { Method = method, Payload = ByteString.CopyFromUtf8(payloadJson) });
        return new AgentMethodResponse { Status = reply.Status, PayloadJson = reply.PayloadJson };
    }

    /// <summary>
    /// Invokes the method and reads its Ok answer.
    /// </summary>
    public async Task<T> InvokeOkAsync<T>(string method, object payload)
    {
        var response = await InvokeAsync(method, JsonSerializer.Serialize(payload));
        Assert.True(response.Status == AgentMethodStatus.Ok, $"{method}: {response.Status} {response.PayloadJson}");
        // Names are matched without case because the connector answers with camelCase properties
        // (GetAttributeAsync reads "value"), while the response types use PascalCase.
        return JsonSerializer.Deserialize<T>(response.PayloadJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
    }

    public async Task DisposeAsync()
    {
        _channel?.Dispose();
        await Connector.DisposeAsync();
        // The process is stopped first because its directory copy and logs live in this folder.
        Directory.Delete(_folder, recursive: true);
    }
}
