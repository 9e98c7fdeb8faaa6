/*
 * Builds a signed JWT for a given audience that names the host as both issuer and subject and
 * carries the caller's nonce and a random token id; the token is signed with the caller's ECDSA
 * key using the protocol's algorithm.
 */
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography;

namespace SolbeLor.Agent.Authentication;

public sealed class AgentClientAssertionFactory
{
    public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Provider caching is turned off, so a signature provider made for one call's key is not kept
    /// and reused.
    /// </summary>
    private static readonly CryptoProviderFactory NonCachingCryptoProviderFactory = new()
    {
        CacheSignatureProviders = false
    };
    private readonly JsonWebTokenHandler _handler = new();

    public string Create(Guid hostId, string audience, string nonce, ECDsa signingKey)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(audience);
        ArgumentException.ThrowIfNullOrWhiteSpace(nonce);
        ArgumentNullException.ThrowIfNull(signingKey);

        // One timestamp sets issued-at, not-before and expiry, so a token made at 10:00:00 UTC
        // expires at 10:02:00.
        var now = DateTime.UtcNow;
        var identifier = hostId.ToString();
        var descriptor = new SecurityTokenDescriptor
        {
            Issuer = identifier,
            Audience = audience,
            IssuedAt = now,
            NotBefore = now,
            Expires = now.Add(Lifetime),
            SigningCredentials = new SigningCredentials(
                new ECDsaSecurityKey(signingKey),
                AgentAssertionProtocol.SignatureAlgorithm)
            {
                CryptoProviderFactory = NonCachingCryptoProviderFactory
            },
            Claims = new Dictionary<string, object>
            {
                ["sub"] = identifier,
                ["jti"] = Guid.NewGuid().ToString("N"),
                [AgentAssertionProtocol.NonceClaim] = nonce
            }
        };

        return _handler.CreateToken(descriptor);
    }
}
