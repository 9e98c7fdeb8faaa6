namespace SolbeLor.Agent.Contracts;

public record UnlockAccountRequest
{
	/// <summary>
	/// Domain-qualified SID, as in <see cref="ChangePasswordRequest.Sid"/>.
	/// </summary>
	public required string Sid { get; init; }
}

public record UnlockAccountResponse
{
	/// <summary>
	/// True when the account was locked and is now unlocked; false when it was not locked.
	/// </summary>
	public required bool Success { get; init; }
	public string? Error { get; init; }
	public string? ErrorCode { get; init; }
}
