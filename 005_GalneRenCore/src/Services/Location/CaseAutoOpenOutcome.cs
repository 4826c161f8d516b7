namespace GalneRen.Core.Services.Location;

/// <summary>
/// What happened when a foreground location event was evaluated for auto-opening a case (§32.11,
/// ADR-0178 D3). Every outcome here reflects evaluated device-local data only — nothing ever leaves
/// the device, and the app's own time entry is never affected by any of these.
/// </summary>
public enum CaseAutoOpenOutcome
{
    /// <summary>The 90-second re-evaluation throttle is still running — nothing was evaluated at all,
    /// no position was requested from the device.</summary>
    Throttled = 0,

    /// <summary>Location permission is not granted (and was not requested here — launch time, when the
    /// system prompt normally happens, is the only place D3 permits asking for it); nothing was
    /// evaluated.</summary>
    NotAuthorized,

    /// <summary>No case had both an erase ticket and at least one geocoded pin (D5's candidate set was
    /// empty) — nothing to match the position against.</summary>
    NoCandidates,

    /// <summary>No position could be obtained from the device (§32.11: "no known position or timeout"
    /// is handled exactly like inaccurate).</summary>
    NoPosition,

    /// <summary>The obtained position's accuracy at the 200 m radius is 100 m or worse — not reliable
    /// enough to match a case against (§32.11).</summary>
    Inaccurate,

    /// <summary>The position matched no case within its effective radius (even after the explicit
    /// 200 → 300 m / 300 → 500 m adjustment — never an automatic recomputation, D5).</summary>
    NoMatch,

    /// <summary>More than one case matched at the same (already-adjusted) radius — D3's "more than one
    /// hit" case, where nothing opens automatically and the educational note says so rather than
    /// guessing.</summary>
    Ambiguous,

    /// <summary>Exactly one case matched, but it is already open — nothing repeats (D3).</summary>
    AlreadyOpen,

    /// <summary>Exactly one case matched and was opened.</summary>
    Open,
}
