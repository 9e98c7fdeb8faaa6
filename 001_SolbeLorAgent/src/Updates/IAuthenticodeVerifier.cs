namespace SolbeLor.Agent.Updates;

public interface IAuthenticodeVerifier
{
    /// <summary>
    /// Returns a string taken from the file's Authenticode signature.
    /// </summary>
    string? Verify(string filePath);
}
