namespace SolbeLor.Agent.Contracts;

/// <summary>
/// Sent to the agent to set a user's password. Only Sid and NewPassword must be set; the obsolete
/// members remain so older connectors can still read them, and they stay null unless a caller sets
/// them.
/// </summary>
public record ChangePasswordRequest
{
    /// <summary>
    /// Not used anymore. The agent use Active directory ADSI and the user is the SYSTEM user.
    /// Used for previous connector versions
    /// </summary>
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapUrl { get; init; } = null;

    /// <summary>
    /// Not used anymore. The agent use Active directory ADSI and the user is the SYSTEM user.
    /// Used for previous connector versions
    /// </summary>
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapUsername { get; init; } = null;

    /// <summary>
    /// Not used anymore. The agent use Active directory ADSI and the user is the SYSTEM user.
    /// Used for previous connector versions
    /// </summary>
    [Obsolete("This property is not used anymore with the new agent")]
    public string? LdapPassword { get; init; } = null;

    /// <summary>
    /// Domain-qualified SID (e.g. <c>INTRANET\S-1-5-21-...-1104</c>), typically from the token's <c>objectSid</c> claim.
    /// </summary>
    public required string Sid { get; init; }

    /// <summary>
    /// Obsolete, used only for connector that don't support SID search.
    /// </summary>
    [Obsolete("Use Sid. Only connectors older than the SID lookup read it.")]
    public string? SamAccountName { get; init; }

    /// <summary>
    /// The new password
    /// </summary>
    public required string NewPassword { get; init; }
}
