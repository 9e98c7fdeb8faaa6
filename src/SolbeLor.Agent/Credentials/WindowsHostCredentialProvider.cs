/*
 * Loads or creates the host's certificate in LocalMachine\My. Load finds the configured thumbprint
 * and requires a private key. IssueNew first removes the previous certificate and any key
 * persisted under the fixed name. It then creates a machine P-256 key, preferring the TPM provider
 * over the Software KSP. It self-signs a certificate, adds it to the store and reloads it by
 * thumbprint. The fixed key name links deletion and creation, so IssueNew must delete before it
 * creates.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace SolbeLor.Agent.Credentials;

/// <summary>
/// Loads and issues the host's machine certificate from the Windows certificate store. The
/// signing key (TPM Platform Crypto Provider, no export, P-256) never leaves the machine.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsHostCredentialProvider : IHostCredentialProvider
{
    /// <summary>
    /// Fixed persisted-key name, shared by key creation, lookup and deletion, so only one host key
    /// exists per provider.
    /// </summary>
    private const string KeyName = "SolbeLor.Agent.Host";
    private const string PlatformCryptoProvider = "Microsoft Platform Crypto Provider";

    private readonly AgentOptions _options;
    private readonly ILogger<WindowsHostCredentialProvider> _logger;

    public WindowsHostCredentialProvider(IOptions<AgentOptions> options, ILogger<WindowsHostCredentialProvider> logger)
    {
        // The options value is captured once here, so IssueNew removes the thumbprint configured
        // at construction time.
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public IHostCredentials Load(CancellationToken cancellationToken = default)
    {
        var thumbprint = _options.CertThumbprint;
        if (string.IsNullOrWhiteSpace(thumbprint))
        {
            throw new InvalidOperationException(
                "No host certificate is configured (registry CertThumbprint is missing). "
                + "Re-enroll this machine with the enroll verb.");
        }

        // A certificate with the right thumbprint but no private key counts as not found.
        var certificate = TryFindByThumbprint(thumbprint)
            ?? throw new InvalidOperationException(
                $"The configured host certificate {thumbprint} was not found in "
                + "LocalMachine\\My. Re-enroll this machine with the enroll verb.");

        HostCredentialLog.HostCertificateLoaded(_logger, certificate.Thumbprint);
        return new CertificateHostCredentials(certificate);
    }

    /// <inheritdoc />
    public IHostCredentials IssueNew(CancellationToken cancellationToken = default)
    {
        // Clearing the old certificate and key first leaves the fixed key name free for
        // CngKey.Create, which is given no overwrite option.
        RemovePreviousCertificate();
        DeletePersistedKey();

        using var machineKey = CreateMachineKey();
        using var ecdsa = new ECDsaCng(machineKey);
        using var unbound = HostCertificate.BuildSelfSigned(ecdsa);

        using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Add(unbound);

            // The returned credentials wrap the store's copy, found with the same private-key
            // check as Load, not the in-memory certificate that is disposed when this method
            // returns.
            var issued = TryFindByThumbprint(unbound.Thumbprint)
                         ?? throw new InvalidOperationException("Host certificate was not found after being added to the store.");
            issued.FriendlyName = "SolbeLor Agent host credential";

            HostCredentialLog.HostCertificateIssued(_logger, issued.Thumbprint);
            return new CertificateHostCredentials(issued);
        }
    }

    /// <summary>
    /// Returns the first certificate that matches and has a private key, and disposes every other
    /// enumerated instance. The caller owns the result.
    /// </summary>
    private static X509Certificate2? TryFindByThumbprint(string thumbprint)
    {
        using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        X509Certificate2? match = null;
        foreach (var certificate in store.Certificates)
        {
            // The null check keeps only the first match, so any later duplicate is disposed like a
            // non-match.
            if (match is null
                && string.Equals(certificate.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase)
                && certificate.HasPrivateKey)
            {
                match = certificate;
                continue;
            }

            certificate.Dispose();
        }

        return match;
    }

    /// <summary>
    /// Removes every certificate whose thumbprint matches the configured one, whether or not it has
    /// a private key. On first enrollment, with no thumbprint configured, nothing is removed.
    /// </summary>
    private void RemovePreviousCertificate()
    {
        var thumbprint = _options.CertThumbprint;
        if (string.IsNullOrWhiteSpace(thumbprint))
        {
            return;
        }

        using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        foreach (var certificate in store.Certificates)
        {
            // Each enumerated instance is disposed after the comparison, including those removed
            // from the store.
            using (certificate)
            {
                if (!string.Equals(certificate.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                store.Remove(certificate);
                HostCredentialLog.PreviousHostCertificateRemoved(_logger, thumbprint);
            }
        }
    }

    /// <summary>
    /// Deletes a machine key previously persisted at the well-known name, looking in the
    /// TPM provider first, then the Software KSP.
    /// </summary>
    private void DeletePersistedKey()
    {
        // The || short-circuits, so the Software KSP is checked only when the TPM provider has no
        // key under the name, and at most one key is deleted per call.
        if (TryOpenKey(new CngProvider(PlatformCryptoProvider), out var persistedKey)
            || TryOpenKey(CngProvider.MicrosoftSoftwareKeyStorageProvider, out persistedKey))
        {
            persistedKey.Delete();
            HostCredentialLog.PreviousHostKeyDeleted(_logger, KeyName);
        }
    }

    private CngKey CreateMachineKey()
    {
        try
        {
            // Only a CryptographicException triggers the fallback. Any other exception propagates
            // out of IssueNew after the old certificate and key are already gone.
            return CreateKey(new CngProvider(PlatformCryptoProvider));
        }
        catch (CryptographicException ex)
        {
            HostCredentialLog.PlatformCryptoProviderUnavailable(_logger, ex);
            return CreateKey(CngProvider.MicrosoftSoftwareKeyStorageProvider);
        }
    }

    private static bool TryOpenKey(CngProvider provider, [NotNullWhen(true)] out CngKey? key)
    {
        try
        {
            // Exists and Open use the same machine-key flag as CreateKey. A CryptographicException
            // from either call is reported as false.
            if (CngKey.Exists(KeyName, provider, CngKeyOpenOptions.MachineKey))
            {
                key = CngKey.Open(KeyName, provider, CngKeyOpenOptions.MachineKey);
                return true;
            }
        }
        catch (CryptographicException)
        {
            // Provider not installed / key unreadable — treated as absent.
        }

        key = null;
        return false;
    }

    private static CngKey CreateKey(CngProvider provider)
    {
        // Machine-scoped, no export policy: the private key never leaves the machine.
        var creation = new CngKeyCreationParameters
        {
            ExportPolicy = CngExportPolicies.None,
            KeyCreationOptions = CngKeyCreationOptions.MachineKey,
            Provider = provider
        };

        // The key is persisted under KeyName with machine scope, which is exactly where
        // DeletePersistedKey looks on the next issuance.
        return CngKey.Create(CngAlgorithm.ECDsaP256, KeyName, creation);
    }
}
