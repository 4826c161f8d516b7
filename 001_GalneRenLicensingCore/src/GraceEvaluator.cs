namespace GalneRen.Licensing.Core;

/// <summary>
/// Where a snapshot sits on the grace ladder.
/// </summary>
public enum GraceLevel
{
    /// <summary>Healthy — the snapshot was validated recently; normal capability, no UI.</summary>
    None = 0,

    /// <summary>Validation is overdue but within the grace allowance; a gentle warning shows.</summary>
    Warning = 1,

    /// <summary>Grace nearly exhausted; a stronger warning asks the user to reconnect.</summary>
    Urgent = 3,

    /// <summary>
    /// Grace exhausted — the snapshot no longer admits the account to paid features (exit
    /// criterion 5). UI falls back to Free.
    /// </summary>
    Expired = 2,
}

/// <summary>
/// The outcome of applying the grace policy to a snapshot at an instant.
///
/// Value semantics: two evaluations with the same level and the same instants are equal,
/// and the dates are carried on the value itself — they are not re-derived at the point of
/// display from a service the caller can no longer reach.
/// </summary>
/// <param name="Level">Where the snapshot sits on the ladder.</param>
/// <param name="LastValidatedAtUtc">
/// The last successful signed API validation. Offline TIME stops here; device ELAPSED time
/// never participates.
/// </param>
/// <param name="WarningAtUtc">When a gentle warning appears (exit criterion 4).</param>
/// <param name="UrgentAtUtc">
/// When a stronger warning is shown — after <c>GraceUrgent</c>, before
/// <see cref="ExpiresAtUtc"/>. Present for every ladder level because an offline user must
/// be told the date they stop, and a date nobody computed is a date nobody shows.
/// </param>
/// <param name="ExpiresAtUtc">
/// When grace ends and the snapshot stops admitting paid features (exit criterion 5).
/// </param>
/// <param name="SinceLastValidation">Offline time elapsed, from the last successful validation.</param>
public readonly record struct GraceEvaluation(
    GraceLevel Level,
    DateTimeOffset LastValidatedAtUtc,
    DateTimeOffset WarningAtUtc,
    DateTimeOffset ExpiresAtUtc,
    TimeSpan SinceLastValidation,
    DateTimeOffset UrgentAtUtc = default)
{
    /// <summary>Whether paid features may be used at all at this moment.</summary>
    public bool IsUsable
    {
        // Warning and Urgent both stay usable; only Expired withholds paid features.
        get { return Level != GraceLevel.Expired; }
    }

    /// <summary>Whether any warning UI should be shown.</summary>
    public bool ShouldWarn
    {
        // Expired does not warn: past expiry the UI falls back rather than warning.
        get { return Level == GraceLevel.Warning || Level == GraceLevel.Urgent; }
    }
}

/// <summary>
/// Classifies a snapshot's offline standing.
///
/// Time comes from an injected <see cref="TimeProvider"/> — never
/// <c>DateTime.Now</c> — so the policy is exact and testable without real waiting, and so
/// PLAY's CLOCK IS NEVER CONSULTED. Offline entitlement time moves only because the API moved
/// <c>last_validated_at</c>, which only /v1/licensing/validate does
/// (exit criterion 3, decision #7).
/// </summary>
public sealed class GraceEvaluator
{
    /// <summary>
    /// Injected so tests can fix the instant; the static overload lets callers pass one directly.
    /// </summary>
    private readonly TimeProvider clock;

    public GraceEvaluator(TimeProvider clock)
    {
        this.clock = clock;
    }

    /// <summary>Evaluates a snapshot's grace standing right now.</summary>
    public GraceEvaluation Evaluate(DateTimeOffset lastSuccessfulValidationUtc)
    {
        // Read once so every threshold is compared against the same instant.
        var now = clock.GetUtcNow();
        return Evaluate(lastSuccessfulValidationUtc, now);
    }

    /// <summary>
    /// Evaluates grace standing at a specific instant (for testability and for computing a
    /// future expiry date).
    /// </summary>
    public static GraceEvaluation Evaluate(
        DateTimeOffset lastSuccessfulValidationUtc,
        DateTimeOffset now)
    {
        // All three thresholds hang off the last validation, not off now, so they stay fixed until
        // a new validation moves that instant.
        var warningAt = lastSuccessfulValidationUtc.Add(LicensingLimits.GraceWarning);
        var urgentAt = lastSuccessfulValidationUtc.Add(LicensingLimits.GraceUrgent);
        var expiresAt = lastSuccessfulValidationUtc.Add(LicensingLimits.GraceExpiry);
        // Negative when the validation instant lies after now; that compares below every threshold
        // and yields None.
        var elapsed = now - lastSuccessfulValidationUtc;

        // Checked from the latest threshold down, so the most severe level reached wins. Each
        // boundary is inclusive: exactly at warningAt the level is already Warning.
        var level = now >= expiresAt
            ? GraceLevel.Expired
            : now >= urgentAt
                ? GraceLevel.Urgent
                : now >= warningAt
                    ? GraceLevel.Warning
                    : GraceLevel.None;

        // UrgentAtUtc is passed last because it is the optional parameter; here it is always set,
        // never left at default.
        return new GraceEvaluation(
            level,
            lastSuccessfulValidationUtc,
            warningAt,
            expiresAt,
            elapsed,
            urgentAt);
    }
}
