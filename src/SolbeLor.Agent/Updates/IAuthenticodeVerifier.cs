namespace SolbeLor.Agent.Updates;

public interface IAuthenticodeVerifier
{
    /// <summary>
    /// Returns null when the file's Authenticode signature is trusted and names the expected
    /// signer; otherwise a one-line reason.
    /// </summary>
    string? Verify(string filePath);
}
