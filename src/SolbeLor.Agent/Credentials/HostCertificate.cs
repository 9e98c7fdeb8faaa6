using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SolbeLor.Agent.Credentials;

internal static class HostCertificate
{
    /// <summary>
    /// 730 days is two years from the moment of issue.
    /// </summary>
    private static readonly TimeSpan Validity = TimeSpan.FromDays(730);

    /// <summary>
    /// A self-signed client-authentication certificate for the host key, naming this machine.
    /// </summary>
    public static X509Certificate2 BuildSelfSigned(ECDsa key)
    {
        var request = new CertificateRequest($"CN=SolbeLor Agent {Environment.MachineName}", key, HashAlgorithmName.SHA256);
        // Marks the certificate as not a CA, with the extension flagged critical.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.2")], false));

        var now = DateTimeOffset.UtcNow;
        // The start is backdated five minutes so that a peer whose clock runs slightly behind
        // still accepts it.
        return request.CreateSelfSigned(now.AddMinutes(-5), now.Add(Validity));
    }
}
