/*
 * Carries a password change outcome: success flag plus optional error text and code.
 */
namespace SolbeLor.Agent.Contracts;

public record ChangePasswordResponse
{
    public required bool Success { get; init; }

    public string? Error { get; init; }

    public string? ErrorCode { get; init; }
}
