namespace SolbeLor.Agent.Updates;

/// <summary>The outcome of checking a downloaded update package: Error says why it failed.</summary>
public sealed record UpdateVerification
{
    public required bool Succeeded { get; init; }

    public string? Error { get; init; }

    public static UpdateVerification Ok() => new() { Succeeded = true };

    public static UpdateVerification Fail(string error) => new() { Succeeded = false, Error = error };
}
