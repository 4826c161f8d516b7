namespace GalneRen.Desktop.Services.Licensing;

/// <summary>
/// Runs one <see cref="CheckoutPoller"/> over a <see cref="DesktopProAccount"/> for the active
/// purchase, so the interval, timeout, nudge wiring, cancellation and post-activation link
/// live in one place.
/// </summary>
public sealed class DesktopCheckoutWatcher
{
    /// <summary>How often an open window asks the server whether Pro is active.</summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(15);
    /// <summary>
    /// With a 15 s interval, this is about 60 unprompted checks before TimedOut.
    /// </summary>
    public static readonly TimeSpan PollTimeout = TimeSpan.FromMinutes(15);

    private DesktopProAccount _account;
    private readonly object _sync = new();
    private CancellationTokenSource? _cts;
    private CheckoutPoller? _poller;

    public DesktopCheckoutWatcher(DesktopProAccount account) => _account = account;

    /// <summary>True while a purchase window is being watched.</summary>
    public bool IsWatching { get; private set; }

    /// <summary>
    /// The watched purchase ended: Activated, TimedOut, or Cancelled.
    ///
    /// Fires on the thread the poll resolved on. A run that was replaced or stopped never
    /// fires, because <see cref="Start"/>, <see cref="Stop"/> and <see cref="RunAsync"/> all
    /// agree on ONE poller under the lock.
    /// </summary>
    public event Action<CheckoutPollOutcome>? Finished;

    /// <summary>
    /// Starts watching for the activation, replacing any window already open. The old run is
    /// cancelled and its poller is discarded with it, so nothing it observes can act twice.
    /// </summary>
    public void Start()
    {
        CancellationTokenSource cts;
        CheckoutPoller awaitingConfirmation;
        lock (_sync)
        {
            _cts?.Cancel();
            // Captured inside the lock so the run gets this window's token and poller, never
            // those of a newer start.
            cts = _cts = new CancellationTokenSource();
            // A fresh poller per start, so Checks and the nudge throttle restart with each window.
            awaitingConfirmation = _poller = new CheckoutPoller(_account.PersonalProActiveAsync, PollInterval, PollTimeout);
            IsWatching = true;
        }
        // Not awaited: Start returns at once, and the run reports only through Finished.
        _ = RunAsync(awaitingConfirmation, cts);
    }

    /// <summary>
    /// Cuts the poller's remaining wait short so the confirmation arrives while the checkout
    /// window is still up.
    /// </summary>
    public void Nudge()
    {
        lock (_sync)
        {
            // Inside the lock, so a nudge reaches only the current poller. It does nothing when
            // nothing is watched.
            _poller?.Nudge();
        }
    }

    /// <summary>
    /// Stops watching (app shutdown, sign-out). The run winds down in the background, but it
    /// no longer owns the poller, so it cannot undo this when it lands later.
    /// </summary>
    public void Stop()
    {
        lock (_sync)
        {
            _cts?.Cancel();
            _cts = null;
            _poller = null;
            IsWatching = false;
        }
    }

    private async Task RunAsync(CheckoutPoller awaitingConfirmation, CancellationTokenSource cts)
    {
        var outcome = await awaitingConfirmation.RunAsync(cts.Token).ConfigureAwait(false);

        lock (_sync)
        {
            // A replaced or stopped run ends here silently, even if its outcome was Activated.
            if (!ReferenceEquals(_poller, awaitingConfirmation)) return;
            _poller = null;
            _cts = null;
            IsWatching = false;
        }

        if (outcome is CheckoutPollOutcome.Activated)
        {
            // Links the Pro grant to the connected account; a failure here is recorded and
            // does not stop the change notification.
            if (_account.IsConnected)
            {
                try
                {
                    // Linking is attempted only when an account is connected. The Pro activation
                    // itself stands either way.
                    await _account.LinkOwnProAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    DesktopDiagnostics.Record(ex, "Licensing.CheckoutLink");
                }
            }
            // Raised even when linking failed, so listeners still see the tier change.
            _account.RaiseChanged();
        }
        // Raised after the state is cleared, so a handler sees IsWatching false and may call Start
        // again.
        Finished?.Invoke(outcome);
    }
}
