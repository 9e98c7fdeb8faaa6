/*
 * Source-generated logging methods for host-credential work. WindowsHostCredentialProvider calls
 * them when it loads a certificate, issues a new one, removes the previous certificate and key,
 * and falls back from the TPM provider. Messages carry only thumbprints and the key name, never
 * key material.
 */
using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Credentials;

/// <summary>Structured log sites for host-credential issuance.</summary>
internal static partial class HostCredentialLog
{
    [LoggerMessage(Level = LogLevel.Warning, Message = "Issuing an EPHEMERAL host credential (no TPM, not persisted) — dev/non-Windows only.")]
    internal static partial void IssuingEphemeralCredential(ILogger logger);

    [LoggerMessage(Level = LogLevel.Information, Message = "Loaded host certificate {Thumbprint}")]
    internal static partial void HostCertificateLoaded(ILogger logger, string thumbprint);

    [LoggerMessage(Level = LogLevel.Information, Message = "Issued host certificate {Thumbprint}")]
    internal static partial void HostCertificateIssued(ILogger logger, string thumbprint);

    /// <summary>
    /// Logged once for each removed certificate, so several store entries with the same thumbprint
    /// give several entries.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Information, Message = "Removed previous host certificate {Thumbprint}")]
    internal static partial void PreviousHostCertificateRemoved(ILogger logger, string thumbprint);

    [LoggerMessage(Level = LogLevel.Information, Message = "Deleted previously persisted host key {KeyName}")]
    internal static partial void PreviousHostKeyDeleted(ILogger logger, string keyName);

    /// <summary>
    /// Carries the CryptographicException from the TPM provider and is logged just before the same
    /// key is created in the Software KSP instead.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "TPM Platform Crypto Provider unavailable; falling back to the Software KSP.")]
    internal static partial void PlatformCryptoProviderUnavailable(ILogger logger, Exception exception);
}
