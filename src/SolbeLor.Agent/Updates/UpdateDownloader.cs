using Microsoft.Extensions.Options;

namespace SolbeLor.Agent.Updates;

/// <summary>
/// Fetches an update package into Agent:StagingPath, refusing one larger than
/// Agent:MaxPackageSizeBytes whether or not the server states its length.
/// </summary>
public sealed class UpdateDownloader : IUpdateDownloader
{
    private readonly HttpClient _httpClient;
    private readonly AgentOptions _options;

    public UpdateDownloader(HttpClient httpClient, IOptions<AgentOptions> options)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
    }

    public async Task<string> DownloadAsync(string url, CancellationToken cancellationToken)
    {
        var limit = _options.MaxPackageSizeBytes;
        using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        if (response.Content.Headers.ContentLength > limit)
            throw TooLarge(limit);

        Directory.CreateDirectory(_options.StagingPath);
        var path = Path.Combine(_options.StagingPath, $"{Guid.NewGuid():N}.msi");
        try
        {
            await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
            await using var target = File.Create(path);
            var buffer = new byte[81920];
            long total = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
            {
                total += read;
                if (total > limit)
                    throw TooLarge(limit);
                await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            }
        }
        catch
        {
            File.Delete(path);
            throw;
        }

        return path;
    }

    private static InvalidDataException TooLarge(long limit) =>
        new($"The update package is larger than Agent:MaxPackageSizeBytes ({limit} bytes).");
}
