namespace SolbeLor.Agent.ServiceAccount;

/// <summary>The hidden by-path command's one-line result (strict mirror of the other workers).</summary>
public sealed record ServiceAccountAssignment
{
    /// <summary>
    /// Ok leaves Error null and Fail sets it, so callers read Error only on failure.
    /// </summary>
    public required bool Succeeded { get; init; }

    public string? Error { get; init; }

    public static ServiceAccountAssignment Ok() => new() { Succeeded = true };

    public static ServiceAccountAssignment Fail(string error) => new() { Succeeded = false, Error = error };
}
