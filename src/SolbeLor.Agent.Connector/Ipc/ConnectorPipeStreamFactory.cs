using System.IO.Pipes;
using System.Runtime.Versioning;
using Microsoft.AspNetCore.Server.Kestrel.Transport.NamedPipes;

namespace SolbeLor.Agent.Connector.Ipc;

/// <summary>
/// Creates each instance of the connector's pipe with the PipeSecurity the transport carries.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class ConnectorPipeStreamFactory
{
    public NamedPipeServerStream Create(CreateNamedPipeServerStreamContext context) =>
        NamedPipeServerStreamAcl.Create(
            context.NamedPipeEndPoint.PipeName,
            PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte,
            context.PipeOptions,
            inBufferSize: 0,
            outBufferSize: 0,
            context.PipeSecurity);
}
