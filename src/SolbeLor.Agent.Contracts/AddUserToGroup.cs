namespace SolbeLor.Agent.Contracts;

/// <summary>
///   Group membership request
/// </summary>
public record AddUserToGroupRequest
{
    /// <summary>
    ///   SAM account name of user to add, or DN of the object to add
    /// </summary>
    public required string SamAccountName { get; init; }

    /// <summary>
    ///   DN of the group to add the user to
    /// </summary>
    public required string GroupDistinguishedName { get; init; }
}

/// <summary>
///   Group operation response
/// </summary>
public record AddUserToGroupResponse
{
    /// <summary>
    ///   True if membership was added successfully
    /// </summary>
    public required bool Success { get; init; }

    /// <summary>
    ///   Optional: error message if operation failed
    /// </summary>
    public string? Error { get; init; }

    /// <summary>
    ///   Optional: AD-specific error code if failed
    /// </summary>
    public string? ErrorCode { get; init; }
}
