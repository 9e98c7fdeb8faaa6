/*
 * Request to find users by a single attribute name and value.
 */
namespace SolbeLor.Agent.Contracts;

public record FindUsersByAttributeRequest
{
    /// <summary>
    /// Obsolete marks these connection fields, so any code still setting or reading them gets a
    /// compiler warning.
    /// </summary>
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapUrl { get; init; }
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapUsername { get; init; }
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapPassword { get; init; }

    /// <summary>
    /// Attribute and Value are required, so every initializer must set both.
    /// </summary>
    public required string Attribute { get; init; }
    public required string Value { get; init; }
}
