namespace SolbeLor.Agent.Contracts;

/// <summary>
/// The directory methods the connector runs; the agent forwards these names and no others.
/// </summary>
public static class AgentMethodNames
{
    public const string SetPassword = "SetPassword";
    public const string GetStatus = "GetStatus";
    public const string GetUser = "GetUser";
    public const string GetUserAttribute = "GetUserAttribute";
    public const string GetOrganizationalUnits = "GetOrganizationalUnits";
    public const string FindUserAttribute = "FindUserAttribute";
    public const string UnlockAccount = "UnlockAccount";
    public const string CreateUser = "CreateUser";
    public const string MoveUser = "MoveUser";
    public const string AddUserToGroup = "AddUserToGroup";

    /// <summary>
    /// The comparison is ordinal, so "getuser" is not in the set. A new constant must also be
    /// listed here, or it is not forwarded.
    /// </summary>
    public static readonly IReadOnlySet<string> Directory = new HashSet<string>(StringComparer.Ordinal)
    {
        SetPassword, GetStatus, GetUser, GetUserAttribute, GetOrganizationalUnits,
        FindUserAttribute, UnlockAccount, CreateUser, MoveUser, AddUserToGroup
    };
}
