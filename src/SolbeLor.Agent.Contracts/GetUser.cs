/*
 * Defines records for a user lookup: the request is keyed by a required Sid, the response carries
 * one required string Blob, and a further record lists user fields of which only Guid,
 * SamAccountName and UserPrincipalName must be set.
 */
namespace SolbeLor.Agent.Contracts;

public record GetUserRequest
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

	public GetUserRequest()
	{
	}
}

public record GetUserResponse
{
	public required string Blob { get; init; }
}

public record GetUserResponseBlob
{
	public required string Guid { get; init; }
	public required string SamAccountName { get; init; }
	public required string UserPrincipalName { get; init; }
	public string? GivenName { get; init; }
	public string? MiddleName { get; init; }
	public string? Surname { get; init; }
	public string? EmailAddress { get; init; }
	public string? EmployeeId { get; init; }
	/// <summary>
	/// Nullable DateTime values, so these two can stay null when no time is supplied.
	/// </summary>
	public DateTime? AccountLockoutTime { get; init; }
	public DateTime? LastLogon { get; init; }

	public GetUserResponseBlob()
	{
	}
}
