/*
 * Contract for checking the identity behind a connected named-pipe client stream.
 */
using System.IO.Pipes;

namespace SolbeLor.Agent.Ipc;

public interface IConnectorIdentityVerifier
{
    void Verify(NamedPipeClientStream pipe);
}
