/*
 * Options for listing organizational units: include members or not, and which extra properties to
 * return.
 */
namespace SolbeLor.Agent.Contracts;

public class GetOrganizationalUnitsRequest
{
    public bool IncludeMembers { get; init; }
    public IReadOnlyList<string> Properties { get; init; } = Array.Empty<string>();
}
