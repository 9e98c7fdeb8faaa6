/*
 * Contracts for loading or newly issuing host credentials: a certificate thumbprint, the
 * certificate's DER bytes in Base64, and an ECDSA signing key.
 */
using System.Security.Cryptography;

namespace SolbeLor.Agent.Credentials;

public interface IHostCredentialProvider
{
    IHostCredentials Load(CancellationToken cancellationToken = default);

    IHostCredentials IssueNew(CancellationToken cancellationToken = default);
}

public interface IHostCredentials
{
    string Thumbprint { get; }
    string CertificateDerBase64 { get; }
    ECDsa GetSigningKey();
}
