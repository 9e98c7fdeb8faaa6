/*
 * Contract for checking a file against an expected SHA-256 value asynchronously.
 */
namespace SolbeLor.Agent.Updates;

public interface IUpdatePackageVerifier
{
    Task<UpdateVerification> VerifyAsync(string filePath, string expectedSha256, CancellationToken cancellationToken);
}
