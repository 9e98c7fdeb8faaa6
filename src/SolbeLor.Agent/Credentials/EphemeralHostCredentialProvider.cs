using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Credentials;

/// <summary>
/// Off Windows: a P-256 key and its self-signed certificate held in memory for this process only.
/// </summary>
public sealed class EphemeralHostCredentialProvider : IHostCredentialProvider
{
    private readonly ILogger<EphemeralHostCredentialProvider> _logger;
    private readonly Lock _lock = new();
    private IHostCredentials? _current;

    public EphemeralHostCredentialProvider(ILogger<EphemeralHostCredentialProvider> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public IHostCredentials Load(CancellationToken cancellationToken = default)
    {
        // The first Load issues a credential, and later calls return the same one, so the whole
        // process shares one key.
        lock (_lock) return _current ??= Issue();
    }

    public IHostCredentials IssueNew(CancellationToken cancellationToken = default)
    {
        // Replaces the held credential, so later Load calls return the new one.
        lock (_lock) return _current = Issue();
    }

    private CertificateHostCredentials Issue()
    {
        HostCredentialLog.IssuingEphemeralCredential(_logger);
        // The key can be disposed here because the certificate CreateSelfSigned returns carries
        // its own copy of the private key.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        return new CertificateHostCredentials(HostCertificate.BuildSelfSigned(key));
    }
}
