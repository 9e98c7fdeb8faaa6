/*
 * Contract for downloading from a URL and returning a string asynchronously.
 */
namespace SolbeLor.Agent.Updates;

public interface IUpdateDownloader
{
    Task<string> DownloadAsync(string url, CancellationToken cancellationToken);
}
