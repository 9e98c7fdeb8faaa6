namespace SolbeLor.Agent.Contracts;

public record CreateUserRequest
{
    /// <summary>
    /// The account name, its UPN and the DN of the organizational unit that receives it are
    /// required; the other details may stay null.
    /// </summary>
    public required string SamAccountName { get; init; }
    public required string UserPrincipalName { get; init; }
    public required string OrganizationalUnit { get; init; }
    public string? DisplayName { get; init; }
    public string? GivenName { get; init; }
    public string? Surname { get; init; }
    public string? EmailAddress { get; init; }
    public string? EmployeeId { get; init; }
}
