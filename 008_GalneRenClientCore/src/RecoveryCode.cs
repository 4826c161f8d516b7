namespace GalneRen.Client.Core;

/// <summary>
/// Pure policy of the recovery section's time-boxed code reveal — no timers, no
/// UI-thread assumption, so tests drive every phase deterministically.
/// </summary>
/// <remarks>
/// A reveal is a series of awaited checks, not a wall-clock countdown. A new generation
/// on every begin/end plus a per-reveal token ties a check's work to its own reveal:
/// <list type="bullet">
/// <item>hide mid-check stops everything downstream — no cache write behind a hidden state;</item>
/// <item>hide + reveal again cancels the first check cleanly;</item>
/// <item>the generation guards anything that survives a token — a superseded session
///       never hides another session's content.</item>
/// </list>
/// The display hooks run around the single reveal-display hold, see
/// <see cref="TryAcquireDisplay"/>.
/// </remarks>
public sealed class RecoveryRevealSession(Action? acquireDisplay = null, Action? releaseDisplay = null)
{
    private readonly Lock _gate = new();
    private CancellationTokenSource? _active;
    private long _generation;
    private bool _suspended;
    private bool _displayHeld;

    /// <summary>True while the session forbids new reveals (between <see cref="Suspend"/> and <see cref="Resume"/>).</summary>
    public bool IsSuspended { get { lock (_gate) return _suspended; } }

    /// <summary>True between a reveal's display acquire and its release.</summary>
    public bool IsDisplayHeld { get { lock (_gate) return _displayHeld; } }

    /// <summary>Starts a check; supersedes and cancels any in-flight one.</summary>
    public RecoveryRevealTicket Begin()
    {
        // Ending first releases any display hold and cancels the previous token before the new
        // generation is issued.
        End();
        lock (_gate)
        {
            _generation++;
            // While suspended the ticket is born cancelled and _active stays null, so IsCurrent is
            // false for it.
            if (_suspended) return new RecoveryRevealTicket(_generation, new CancellationToken(true));
            _active = new CancellationTokenSource();
            return new RecoveryRevealTicket(_generation, _active.Token);
        }
    }

    /// <summary>
    /// Ends the current check: advances the generation, cancels the in-flight check and
    /// releases the display hold if one was taken.
    /// </summary>
    public void End()
    {
        CancellationTokenSource? active;
        bool displayHeld;
        lock (_gate)
        {
            // Bumping the generation invalidates every ticket handed out so far, even if its token
            // is not yet cancelled.
            _generation++;
            active = _active;
            _active = null;
            displayHeld = _displayHeld;
            _displayHeld = false;
        }
        // Cancel and the release hook run outside the lock so callbacks cannot re-enter under it.
        active?.Cancel();
        if (displayHeld)
        {
            releaseDisplay?.Invoke();
        }
    }

    /// <summary>True while <paramref name="ticket"/>'s check is still the current, uncancelled one.</summary>
    public bool IsCurrent(RecoveryRevealTicket ticket)
    {
        lock (_gate) return IsCurrentLocked(ticket);
    }

    /// <summary>
    /// Grants <paramref name="ticket"/>'s current reveal the single reveal-display hold, or
    /// refuses when that reveal is no longer current — cancelled, superseded, or suspended.
    /// A hold that is already taken is granted again without a second acquire.
    /// </summary>
    public bool TryAcquireDisplay(RecoveryRevealTicket ticket)
    {
        lock (_gate)
        {
            // A refused reveal never calls acquireDisplay, so acquire and release stay paired.
            if (!IsCurrentLocked(ticket)) return false;
            if (_displayHeld) return true;
            _displayHeld = true;
        }
        // Fires after the hold is taken and only on a new hold.
        acquireDisplay?.Invoke();
        return true;
    }

    /// <summary>
    /// Ends the current check AND suspends the view until <see cref="Resume"/>
    /// (navigated away): no check fires, no toggle sticks, no message for a detached view.
    /// </summary>
    public void Suspend()
    {
        // The flag is set before End so a concurrent Begin cannot slip in an active reveal between
        // the two.
        lock (_gate) _suspended = true;
        End();
    }

    /// <summary>
    /// Resume only lifts the block; it starts no check, the caller must Begin again.
    /// </summary>
    public void Resume()
    {
        lock (_gate) _suspended = false;
    }

    /// <summary>
    /// Runs one check under the preserved ordering invariants: cancellation is observed
    /// before and after the awaited verdict, a faulted check degrades to
    /// <see cref="RecoveryCodeState.Unknown"/> plus the caller's log hook, and
    /// <c>null</c> means "nothing may happen" — the caller applies no state change and
    /// writes no cache.
    /// </summary>
    public async Task<RecoveryCodeCheck?> CheckAsync(
        RecoveryRevealTicket ticket,
        Func<CancellationToken, Task<RecoveryCodeCheck>> check,
        Action<Exception>? onError = null)
    {
        if (!IsCurrent(ticket)) return null;
        RecoveryCodeCheck outcome;
        try
        {
            // The check gets the ticket's token so End or a newer Begin cancels it.
            outcome = await check(ticket.Token);
        }
        catch (OperationCanceledException) when (ticket.Token.IsCancellationRequested)
        {
            return null;
        }
        catch (Exception ex)
        {
            onError?.Invoke(ex);
            outcome = new RecoveryCodeCheck(RecoveryCodeState.Unknown, null);
        }
        // Re-checked after the await: a hide during the check drops even a successful outcome.
        return IsCurrent(ticket) ? outcome : null;
    }

    /// <summary>
    /// "New code" rotation for <paramref name="ticket"/>'s session. A started rotation runs
    /// with <see cref="CancellationToken.None"/>, not the reveal's token, so an interleaved
    /// toggle never aborts it mid-call. The result is only marked for display when the
    /// reveal is still current once the rotation finished.
    /// </summary>
    public async Task<RecoveryRotation> RotateAsync(RecoveryRevealTicket ticket,
        Func<CancellationToken, Task<string?>> rotate)
    {
        // Whitespace-only codes count as not stored and are never returned.
        var code = await rotate(CancellationToken.None);
        var stored = !string.IsNullOrWhiteSpace(code);
        // Display needs both a stored code and a still-current reveal; a stale rotation still
        // reports nothing to show.
        return new RecoveryRotation(stored ? code : null, stored && IsCurrent(ticket));
    }

    private bool IsCurrentLocked(RecoveryRevealTicket ticket)
        => !_suspended && _active is { IsCancellationRequested: false } && ticket.Generation == _generation;
}

/// <summary>Identifies one reveal check by its generation and cancellation token.</summary>
public readonly record struct RecoveryRevealTicket(long Generation, CancellationToken Token);

/// <summary>Outcome of <see cref="RecoveryRevealSession.RotateAsync"/>.</summary>
public sealed record RecoveryRotation(string? Code, bool Display)
{
    /// <summary>True when the rotation produced a code.</summary>
    public bool Stored => !string.IsNullOrWhiteSpace(Code);
}
