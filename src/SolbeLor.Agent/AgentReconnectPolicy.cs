using Microsoft.AspNetCore.SignalR.Client;

namespace SolbeLor.Agent;

/// <summary>
/// Fixed-schedule SignalR reconnect policy for the agent hub connection: ~0s (immediate),
/// ~2s, ~5s, ~10s, then ~30s thereafter, each with up to 50% added jitter so a fleet of
/// agents doesn't thundering-herd the hub after a service restart. Never gives up (agents
/// are long-lived; the worker's scope keeps it connecting until the service stops).
/// </summary>
public sealed class AgentReconnectPolicy : IRetryPolicy
{
    private static readonly TimeSpan[] Schedule =
    {
        TimeSpan.Zero,
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(5),
        TimeSpan.FromSeconds(10),
        TimeSpan.FromSeconds(30)
    };

    private const double JitterFraction = 0.5;

    public TimeSpan? NextRetryDelay(RetryContext retryContext)
    {
        // The count is clamped to the last index, so retry 4 and every later retry use 30s. The
        // int cast is safe after the clamp.
        var index = (int)Math.Min(retryContext.PreviousRetryCount, Schedule.Length - 1);
        var baseDelay = Schedule[index];

        // The immediate first retry gets no jitter.
        if (baseDelay == TimeSpan.Zero)
            return baseDelay;

        // The added delay is under half the base. For example, base 10s with NextDouble 0.6 gives
        // 10*0.3 = 3s, so the retry waits 13s.
        var jitter = baseDelay * (JitterFraction * Random.Shared.NextDouble());
        return baseDelay + jitter;
    }
}
