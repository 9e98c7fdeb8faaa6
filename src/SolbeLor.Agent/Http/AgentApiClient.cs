using System.Net.Http.Headers;
using System.Net.Http.Json;
using SolbeLor.Agent.Authentication;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Http;

/// <summary>
/// The management API's agent endpoints under Agent:ApiBaseUrl.
/// </summary>
public sealed class AgentApiClient
{
    private readonly HttpClient _httpClient;

    public AgentApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    /// <summary>
    /// Enrolls the host certificate with an enrollment token and returns the new host id.
    /// </summary>
    public async Task<Guid> EnrollAsync(string enrollmentToken, string certificateDerBase64, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "api/agents/enroll")
        {
            Content = JsonContent.Create(new CertificateBody(certificateDerBase64)),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", enrollmentToken);
        var enrollment = await SendAsync<EnrollResponse>(request, cancellationToken);
        return enrollment.HostId;
    }

    public async Task<string> GetNonceAsync(Guid hostId, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, $"api/agents/{hostId}/nonce");
        return (await SendAsync<AgentNonceResponse>(request, cancellationToken)).Nonce;
    }

    /// <summary>
    /// Exchanges a host-key assertion, with the certificate whose key signed it, for an access token.
    /// </summary>
    public async Task<AgentTokenResponse> GetTokenAsync(Guid hostId, string assertion, string certificateDerBase64, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, $"api/agents/{hostId}/token")
        {
            Content = JsonContent.Create(new CertificateBody(certificateDerBase64)),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue(AgentAssertionProtocol.AuthorizationScheme, assertion);
        return await SendAsync<AgentTokenResponse>(request, cancellationToken);
    }

    private async Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        using var response = await _httpClient.SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(
                $"{request.Method} {request.RequestUri} answered {(int)response.StatusCode} {response.ReasonPhrase}.",
                null,
                response.StatusCode);
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken)
               ?? throw new HttpRequestException($"{request.Method} {request.RequestUri} answered no content.");
    }

    private sealed record CertificateBody(string Certificate);

    private sealed record EnrollResponse(Guid HostId);
}
