namespace SolbeLor.Agent.Connector.Services;

/// <summary>
/// An organizational unit as DirectoryEntryExtensions.ToOrganizationalUnit reads it.
/// </summary>
public record OrganizationalUnit(
    Guid? ParentObjectGuid,
    string Name,
    Guid ObjectGuid,
    IReadOnlyList<string> Members,
    IDictionary<string, object> Properties);

/// <summary>
/// The identity of a user that CreateUser made.
/// </summary>
public record CreatedUser(Guid ObjectGuid, string DistinguishedName);
