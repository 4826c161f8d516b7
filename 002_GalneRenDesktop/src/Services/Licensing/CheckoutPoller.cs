namespace GalneRen.Desktop.Services.Licensing;

/// <summary>
/// Asks "is Pro active now?" until it is, the window closes, or the caller stops it.
///
/// The check is injected and takes a cancellation token, so the wait/cancel/timeout discipline
/// is testable without a server or a network; <b>the caller's check is responsible for
/// honouring the token</b>.
/// </summary>
public sealed class CheckoutPoller
{
    /// <summary>A nudge this close to the previous check is dropped — see <see cref="Nudge"/>.</summary>
    public static readonly TimeSpan MinimumNudgeSpacing = TimeSpan.FromSeconds(3);

    /// <summary>
    /// The shortest wait between checks. Without a floor a window whose remaining time is
    /// nearly spent would busy-loop the server while unwinding.
    /// </summary>
    public static readonly TimeSpan MinimumWait = TimeSpan.FromMilliseconds(100);

    private readonly Func<CancellationToken, Task<bool>> _check;
    private readonly TimeSpan _interval;
    private readonly TimeSpan _timeout;
    private readonly TimeProvider _clock;

    // Read with Volatile.Read: Nudge() may run on a different thread than RunAsync.
    private TaskCompletionSource _nudge;

    // When the check last ran; Nudge uses it to drop nudges that come too soon after a check.
    private DateTimeOffset _lastCheck = DateTimeOffset.MinValue;

    /// <summary>
    /// Values are used as given. A zero timeout still runs one check, then returns TimedOut.
    /// </summary>
    public CheckoutPoller(
        Func<CancellationToken, Task<bool>> isActive,
        TimeSpan interval,
        TimeSpan timeout,
        TimeProvider? clock = null)
    {
        _check = isActive;
        _interval = interval;
        _timeout = timeout;
        _clock = clock ?? TimeProvider.System;
        // Created up front, so a Nudge before RunAsync completes this signal and the first wait
        // ends immediately.
        _nudge = NewSignal();
    }

    /// <summary>How many times the underlying check has run.</summary>
    public int Checks { get; private set; }

    /// <summary>
    /// Cuts the current wait short so the next check runs immediately.
    ///
    /// THROTTLED: a nudge within <see cref="MinimumNudgeSpacing"/> of the last check is
    /// dropped, so a flood of nudges cannot turn into a flood of checks.
    /// </summary>
    public void Nudge()
    {
        // Spacing counts from when the last check started. Example: check at 12:00:00, so a nudge
        // at 12:00:02 is dropped and one at 12:00:04 wakes the wait.
        if (_clock.GetUtcNow() - _lastCheck < MinimumNudgeSpacing) return;
        // Further nudges on an already-completed signal do nothing.
        Volatile.Read(ref _nudge).TrySetResult();
    }

    /// <summary>
    /// Waits until the check succeeds, the timeout elapses, or the token is cancelled.
    ///
    /// <para>
    /// Cancellation reports <see cref="CheckoutPollOutcome.Cancelled"/>, never a timeout.
    /// </para>
    ///
    /// A failed check only means "not yet": the user may still be paying. Only
    /// <see cref="CheckoutPollOutcome.TimedOut"/> ends the wait without an answer.
    /// </summary>
    public async Task<CheckoutPollOutcome> RunAsync(CancellationToken ct = default)
    {
        // The deadline is fixed at entry, so time spent inside checks counts against it.
        var deadline = _clock.GetUtcNow() + _timeout;
        while (true)
        {
            if (ct.IsCancellationRequested) return CheckoutPollOutcome.Cancelled;

            try
            {
                Checks++;
                // Stamped before awaiting, so a slow check does not widen the nudge window.
                _lastCheck = _clock.GetUtcNow();
                if (await _check(ct).ConfigureAwait(false)) return CheckoutPollOutcome.Activated;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only the caller's cancellation counts. A cancellation raised inside the check
                // for another reason, such as a request timeout, falls through as "not yet".
                return CheckoutPollOutcome.Cancelled;
            }
            // Any other failure counts the same as "not active yet"; keep waiting.
            catch (Exception)
            {
            }

            var remaining = deadline - _clock.GetUtcNow();
            if (remaining <= TimeSpan.Zero) return CheckoutPollOutcome.TimedOut;
            // Example: interval 15 s with 4 s left waits 4 s. With 50 ms left it waits the 100 ms
            // floor, and the next round's check runs past the deadline before TimedOut.
            var wait = remaining < _interval ? remaining : _interval;
            if (wait < MinimumWait) wait = MinimumWait;

            // Read before waiting, so a nudge arriving during the wait completes this very signal.
            var nudge = Volatile.Read(ref _nudge);

            // Wake on whichever comes first: a nudge, the end of the wait, or cancellation.
            using var delayCancel = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var delay = Task.Delay(wait, _clock, delayCancel.Token);
            // WhenAny does not throw when the delay is cancelled.
            await Task.WhenAny(nudge.Task, delay).ConfigureAwait(false);

            // Stop this round's delay; delayCancel is this round's own token, so cancelling it
            // never cancels the caller's token.
            delayCancel.Cancel();
            // Cancellation during the wait returns here rather than running one more check.
            if (ct.IsCancellationRequested) return CheckoutPollOutcome.Cancelled;

            // A used-up nudge signal is replaced so the next round can be nudged again.
            if (nudge.Task.IsCompleted)
                Interlocked.CompareExchange(ref _nudge, NewSignal(), nudge);
        }
    }

    // RunContinuationsAsynchronously: completing the signal must never run the wait's
    // continuation inline on the nudging thread.
    private static TaskCompletionSource NewSignal() =>
        new(TaskCreationOptions.RunContinuationsAsynchronously);
}
