namespace SolbeLor.Agent.Updates;

/// <summary>The hidden by-path update command's one-line result on standard output (strict mirror of <c>WorkerProcessResult</c>: failures carry a usage-error or agent-side reason).</summary>
public sealed record UpdateApplyResult
{
    /// <summary>
    /// Build results through Ok or Fail: Ok leaves Error null and Fail sets it, so Error is read
    /// only when Succeeded is false.
    /// </summary>
    public required bool Succeeded { get; init; }

    public string? Error { get; init; }

    public static UpdateApplyResult Ok() => new() { Succeeded = true };

    public static UpdateApplyResult Fail(string error) => new() { Succeeded = false, Error = error };
}
