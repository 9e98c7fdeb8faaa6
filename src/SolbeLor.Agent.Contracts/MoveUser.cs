/*
 * Records for moving a user, named by SamAccountName, into an organizational unit; the response
 * pairs a Success flag with optional error text.
 */
namespace SolbeLor.Agent.Contracts;

public record MoveUserRequest
{
	public required string SamAccountName { get; init; }
	public required string OrganizationalUnit { get; init; }

	public MoveUserRequest()
	{
	}
}

public record MoveUserResponse
{
	public required bool Success { get; init; }
	public string? Error { get; init; }
	public string? ErrorCode { get; init; }

	public MoveUserResponse()
	{
	}
}
