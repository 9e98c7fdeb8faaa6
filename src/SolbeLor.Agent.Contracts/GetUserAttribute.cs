/*
 * Defines records for reading one named attribute of a user chosen by Sid; the response echoes the
 * attribute name alongside its value and a Type string.
 */
namespace SolbeLor.Agent.Contracts;

public record GetUserAttributeRequest
{
	[Obsolete("This property is not used anymore with the new agent")]
	public string? LdapUrl { get; init; }
	[Obsolete("This property is not used anymore with the new agent")]
	public string? LdapUsername { get; init; }
	[Obsolete("This property is not used anymore with the new agent")]
	public string? LdapPassword { get; init; }
	public required string Sid { get; init; }
	[Obsolete("Use Sid. Only connectors older than the SID lookup read it.")]
	public string? SamAccountName { get; init; }
	public required string Attribute { get; init; }

	public GetUserAttributeRequest()
	{
	}
}

public record GetUserAttributeResponse
{
	public required string Attribute { get; init; }
	/// <summary>
	/// Declared as object, so any kind of value fits here; Type carries a text description beside
	/// it.
	/// </summary>
	public required object Value { get; init; }
	public required string Type { get; init; }
}
