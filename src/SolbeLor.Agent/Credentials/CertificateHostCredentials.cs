using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SolbeLor.Agent.Credentials;

/// <summary>
/// The host credential of a certificate with its private key.
/// </summary>
public sealed class CertificateHostCredentials : IHostCredentials
{
    private readonly X509Certificate2 _certificate;

    public CertificateHostCredentials(X509Certificate2 certificate)
    {
        _certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
    }

    public string Thumbprint => _certificate.Thumbprint;

    /// <summary>
    /// Computed on each read, from the certificate's DER encoding.
    /// </summary>
    public string CertificateDerBase64 => Convert.ToBase64String(_certificate.RawData);

    /// <summary>
    /// Each call returns a new key object that the caller must dispose. A certificate whose key is
    /// not ECDsa yields null here and so throws.
    /// </summary>
    public ECDsa GetSigningKey() =>
        _certificate.GetECDsaPrivateKey()
        ?? throw new InvalidOperationException($"Host certificate {Thumbprint} has no ECDsa private key.");
}
