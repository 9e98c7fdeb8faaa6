using System.Security.Cryptography;

namespace SolbeLor.Agent.Updates;

/// <summary>
/// Checks a downloaded package's SHA-256 against the expected one, then its Authenticode signature.
/// </summary>
public sealed class UpdatePackageVerifier : IUpdatePackageVerifier
{
    private readonly IAuthenticodeVerifier _authenticode;

    public UpdatePackageVerifier(IAuthenticodeVerifier authenticode)
    {
        _authenticode = authenticode ?? throw new ArgumentNullException(nameof(authenticode));
    }

    public async Task<UpdateVerification> VerifyAsync(string filePath, string expectedSha256, CancellationToken cancellationToken)
    {
        string actual;
        await using (var package = File.OpenRead(filePath))
        {
            actual = Convert.ToHexString(await SHA256.HashDataAsync(package, cancellationToken));
        }

        if (!string.Equals(actual, expectedSha256?.Trim(), StringComparison.OrdinalIgnoreCase))
            return UpdateVerification.Fail($"SHA-256 mismatch: expected {expectedSha256}, got {actual}.");

        var signatureFailure = _authenticode.Verify(filePath);
        return signatureFailure is null ? UpdateVerification.Ok() : UpdateVerification.Fail(signatureFailure);
    }
}
