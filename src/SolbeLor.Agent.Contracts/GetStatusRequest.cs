/*
 * Status request whose only members are obsolete LDAP settings, so it can be sent empty.
 */
namespace SolbeLor.Agent.Contracts;

public record GetStatusRequest
{
    /// <summary>
    /// Obsolete turns any remaining use of these fields into a compiler warning.
    /// </summary>
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapUrl { get; init; }
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapUsername { get; init; }
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapPassword { get; init; }
}
