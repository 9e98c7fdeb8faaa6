/*
 * Result of creating a user: a success flag, plus error details or the new account's identifiers.
 */
namespace SolbeLor.Agent.Contracts;

public record CreateUserResponse
{
    public required bool Success { get; init; }
    public string? Error { get; init; }
    public string? ErrorCode { get; init; }
    public Guid? ObjectGuid { get; init; }
    public string? DistinguishedName { get; init; }
}
