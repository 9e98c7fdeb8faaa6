/*
 * Lists matching users by account name; the list itself must be set.
 */
namespace SolbeLor.Agent.Contracts;

public record FindUsersByAttributeResponse
{
    public required List<string> SamAccountNames { get; init; }
}
