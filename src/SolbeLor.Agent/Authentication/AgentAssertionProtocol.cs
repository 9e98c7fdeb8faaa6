/*
 * Constants for agent assertions: the authorization scheme name, the ECDSA SHA-256 signing
 * algorithm and the nonce claim name.
 */
using Microsoft.IdentityModel.Tokens;

namespace SolbeLor.Agent.Authentication;

public static class AgentAssertionProtocol
{
    public const string AuthorizationScheme = "AgentAssertion";
    public const string SignatureAlgorithm = SecurityAlgorithms.EcdsaSha256;
    public const string NonceClaim = "nonce";
}
