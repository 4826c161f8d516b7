using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Security;
using GalneRen.Core.Services.Reporting;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Tracks consecutive sync failures and when the next attempt is allowed. All state is read and
/// written under one lock, so callers on different threads see a consistent count and schedule.
/// </summary>
public sealed class SyncRetryBackoff
{
    // Jitter shortens each delay by up to this fraction so clients do not retry in lockstep;
    // the cap below stays a true ceiling.
    public const double JitterRange = 0.2;
    public static readonly TimeSpan DefaultMaximumDelay = TimeSpan.FromHours(1);

    private readonly TimeProvider _time;
    private readonly Func<double> _random;
    private readonly TimeSpan _maximumDelay;
    private readonly object _gate = new();

    private int _consecutiveFailures;
    private DateTimeOffset? _nextAttemptAt;

    public SyncRetryBackoff(TimeProvider? time = null, Func<double>? random = null, TimeSpan? maximumDelay = null)
    {
        _time = time ?? TimeProvider.System;
        _random = random ?? System.Random.Shared.NextDouble;
        var ceiling = maximumDelay ?? DefaultMaximumDelay;
        // A zero or negative ceiling would make every delay zero, so it falls back to the default
        // of one hour.
        _maximumDelay = ceiling > TimeSpan.Zero ? ceiling : DefaultMaximumDelay;
    }

    /// <summary>The largest retry delay this backoff will ever produce.</summary>
    public TimeSpan MaximumDelay => _maximumDelay;

    public int ConsecutiveFailures { get { lock (_gate) return _consecutiveFailures; } }

    public DateTimeOffset? NextAttemptAt { get { lock (_gate) return _nextAttemptAt; } }

    public bool IsDue()
    {
        // With no failure recorded there is no schedule, so an attempt is always due.
        lock (_gate) return _nextAttemptAt is not { } at || _time.GetUtcNow() >= at;
    }

    /// <summary>Records a failed attempt and returns the computed delay before the next one.</summary>
    public TimeSpan RecordFailure(TimeSpan baseInterval, TimeSpan? retryAfter = null)
    {
        lock (_gate)
        {
            // The count stops at 64 so it cannot overflow. The delay itself stops growing far
            // earlier, at the ceiling.
            _consecutiveFailures = Math.Min(_consecutiveFailures + 1, 64);
            var delay = ComputeDelay(baseInterval, _consecutiveFailures, _maximumDelay, Math.Clamp(_random(), 0.0, 1.0));

            // Honour a server-advised Retry-After when it demands a longer wait; never shorten.
            if (retryAfter is { } advised && advised > delay)
                delay = advised < _maximumDelay ? advised : _maximumDelay;

            // The deadline is absolute, so IsDue keeps answering correctly however late it is
            // polled.
            _nextAttemptAt = _time.GetUtcNow() + delay;
            return delay;
        }
    }

    /// <summary>
    /// Records a failure only when it is a transient one worth backing off from. Permanent faults
    /// that no retry can fix leave the schedule untouched.
    /// </summary>
    public bool RecordFailureIfRetryable(Exception exception, TimeSpan baseInterval)
    {
        // Permanent faults return false without touching the count, so they never push the next
        // attempt later.
        if (!IsRetryableFailure(exception, out var retryAfter))
            return false;

        RecordFailure(baseInterval, retryAfter);
        return true;
    }

    public void RecordSuccess() => Reset();

    public void Reset()
    {
        lock (_gate)
        {
            _consecutiveFailures = 0;
            _nextAttemptAt = null;
        }
    }

    /// <summary>Pure backoff calculation, exposed for direct verification.</summary>
    public static TimeSpan ComputeDelay(TimeSpan baseInterval, int consecutiveFailures, TimeSpan maximumDelay, double random)
    {
        // A zero or negative base would yield a zero delay at every step, so five minutes is used
        // instead.
        if (baseInterval <= TimeSpan.Zero)
            baseInterval = TimeSpan.FromMinutes(5);
        if (consecutiveFailures < 1)
            return TimeSpan.Zero;

        // The exponent is capped at 30 so Math.Pow stays finite. For example, a 5 minute base on
        // the 4th failure gives 5 × 2³ = 40 minutes, and the 5th would give 80 minutes, capped at
        // 60.
        var exponent = Math.Min(consecutiveFailures - 1, 30);
        var exponential = baseInterval.TotalMilliseconds * Math.Pow(2, exponent);
        var capped = Math.Min(exponential, maximumDelay.TotalMilliseconds);

        // Reduce rather than extend: the cap stays a true ceiling.
        var multiplier = 1.0 - (JitterRange * Math.Clamp(random, 0.0, 1.0));
        // A random value of 1 removes the full 20%, so a capped 60 minutes becomes 48. A value of
        // 0 keeps it at 60.
        return TimeSpan.FromMilliseconds(capped * multiplier);
    }

    /// <summary>
    /// Network loss, a transient server fault, or explicit throttling — the conditions a retry can
    /// plausibly fix. A permanent client fault is left out.
    /// </summary>
    public static bool IsRetryableFailure(Exception exception, out TimeSpan? retryAfter)
    {
        retryAfter = null;
        switch (exception)
        {
            case SyncApiException { Kind: SyncErrorKind.Network }:
            case HttpRequestException:
            case TimeoutException:
                return true;
            // This is the shape HttpClient uses for its own timeout. Other cancellations fall
            // through and are not retried.
            case TaskCanceledException { InnerException: TimeoutException }:
                return true;
            // A Server error with no status, a 5xx or a 429 counts as transient. Only these carry
            // a Retry-After through to the delay.
            case SyncApiException { Kind: SyncErrorKind.Server } api
                when api.StatusCode is null or >= 500 or 429:
                retryAfter = api.RetryAfter;
                return true;
            default:
                return false;
        }
    }
}

// ---- device auth transport -------------------------------------------------

public interface IAccessTokenProvider
{
    Task<string?> GetAccessTokenAsync(CancellationToken ct = default);
}
