using System.Collections.Frozen;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Pure, persistence-free rules for reporting periods and period closures.
/// </summary>
/// <remarks>
/// <para>
/// <b>Pure &amp; persistence-free.</b> Every method here maps enums, <see cref="DateOnly"/> values
/// and closures to an answer; nothing in this class reads a file, a database, the clock
/// or a static field. Time is always an argument — the caller supplies <c>today</c> — which
/// makes the "has this period ended yet" rule deterministic.
/// </para>
/// <list type="bullet">
/// <item><description>
/// <see cref="ClosureScope"/> — what a closure covers: the case-wide ledger or one named
/// worker's activities.
/// </description></item>
/// <item><description>
/// <see cref="IsLocked(DateOnly, Guid?, Guid?, IEnumerable{ActivityReportClosure})"/> /
/// <see cref="IsPeriodClosed"/> — membership tests: whether a dated entry's period has been
/// closed for its selected scope.
/// </description></item>
/// <item><description>
/// <see cref="CanClose"/> — the closing guard: a <i>completed</i> period
/// (entirely before <c>today</c>) may be closed; a current or future period is rejected.
/// </description></item>
/// <item><description>
/// <see cref="Normalize"/> — snaps an arbitrary date to the first day
/// of its month/year, so a closure's start date is always the canonical period start.
/// </description></item>
/// </list>
/// </remarks>
public static class PeriodClosureRules
{
    /// <summary>
    /// Snaps an arbitrary date to the first day of its period: <c>month</c> to the first of its
    /// month, <c>year</c> to the first of its year, <c>total</c> unchanged.
    /// </summary>
    /// <remarks>
    /// Stored closure dates are not guaranteed to be canonical; this makes every comparison
    /// tolerant of a mis-started stored date.
    /// </remarks>
    public static DateOnly Normalize(ReportPeriodKind kind, DateOnly date) =>
        kind switch
        {
            ReportPeriodKind.Month => new DateOnly(date.Year, date.Month, 1),
            ReportPeriodKind.Year => new DateOnly(date.Year, 1, 1),
            _ => date,
        };

    /// <summary>
    /// The <see cref="ReportPeriod"/> a stored closure covers (its <c>PeriodKind</c> +
    /// <c>PeriodStart</c>).
    /// </summary>
    public static ReportPeriod PeriodOf(ActivityReportClosure closure)
    {
        ArgumentNullException.ThrowIfNull(closure);
        return ReportPeriod.Of(closure.PeriodKind, closure.PeriodStart);
    }

    /// <summary>
    /// Why a closure request for the given period and scope would be rejected, or
    /// <see cref="ClosureRejection.None"/> when the request is sound. Pure domain analysis — no
    /// persistence, no clock.
    /// </summary>
    /// <remarks>
    /// The rule separation: period-shape checks (<c>total</c> period) precede target checks
    /// (scope without its required target) precede the "has this period ended" check. Keeping
    /// them ordered means a caller can surface the <i>single most actionable</i> reason without
    /// re-implementing the precedence.
    /// </remarks>
    public static ClosureRejection Evaluate(
        ReportPeriodKind kind,
        DateOnly periodStart,
        DateOnly today,
        ClosureScope scope,
        Guid? caseId,
        Guid? workerId)
    {
        // The total period is checked first, so a total request is reported as unsupported even
        // when its target is also missing or its start lies in the future.
        if (kind == ReportPeriodKind.Total)
        {
            return ClosureRejection.UnsupportedKind;
        }

        // An empty Guid counts as no target. Covers never matches a closure whose target is
        // Guid.Empty, so such a closure would lock nothing.
        if (scope == ClosureScope.Case && (caseId is null || caseId == Guid.Empty))
        {
            return ClosureRejection.MissingTarget;
        }

        if (scope == ClosureScope.Worker && (workerId is null || workerId == Guid.Empty))
        {
            return ClosureRejection.MissingTarget;
        }

        // Both dates are snapped to their period start before comparing. For example, with a month
        // period, a start of 2024-03-17 and today 2024-03-02 both become 2024-03-01, which gives
        // CurrentPeriod rather than FuturePeriod.
        var normalizedStart = Normalize(kind, periodStart);
        var normalizedToday = Normalize(kind, today);

        if (normalizedStart > normalizedToday)
        {
            return ClosureRejection.FuturePeriod;
        }

        // A period is closeable only when its start is strictly earlier than today's period start.
        // A month still in progress is rejected even on its last day.
        if (normalizedStart == normalizedToday)
        {
            return ClosureRejection.CurrentPeriod;
        }

        return ClosureRejection.None;
    }

    /// <summary>
    /// The closing guard: a period is closeable only once it has <i>ended</i>
    /// relative to <paramref name="today"/>. A future period, the current period and the
    /// <c>total</c> period are rejected with <c>false</c>.
    /// </summary>
    /// <remarks>
    /// This does not decide <i>who</i> may do it — only whether the date window allows it in
    /// principle.
    /// </remarks>
    public static bool CanClose(ReportPeriodKind kind, DateOnly periodStart, DateOnly today) =>
        kind == ReportPeriodKind.Total
            ? false
            : Normalize(kind, periodStart) < Normalize(kind, today);

    /// <summary>
    /// Whether an active <paramref name="closure"/> covers a dated entry — the period contains
    /// <paramref name="date"/> <i>and</i> the closure's scope target matches the entry
    /// (case scope matching the exact <paramref name="caseId"/>; worker scope matching the exact
    /// <paramref name="ownerId"/>). A deactivated closure covers nothing.
    /// </summary>
    public static bool Covers(
        ActivityReportClosure closure,
        DateOnly date,
        Guid? caseId,
        Guid? ownerId)
    {
        ArgumentNullException.ThrowIfNull(closure);

        // An inactive closure is skipped before any date or scope check. A deactivated closure
        // never locks an entry, whatever its period.
        if (!closure.IsActive)
        {
            return false;
        }

        // PeriodOf rebuilds the full calendar period from the stored start. A PeriodStart in the
        // middle of a month still covers that whole month.
        if (!PeriodOf(closure).Contains(date))
        {
            return false;
        }

        // A null entry caseId or ownerId never equals a present target Guid, so entries with no
        // case or owner fall outside every closure of that scope. An unknown scope value covers
        // nothing.
        return closure.Scope switch
        {
            ClosureScope.Case => closure.CaseId is { } c && c != Guid.Empty && caseId == c,
            ClosureScope.Worker => closure.WorkerUserId is { } w && w != Guid.Empty && ownerId == w,
            _ => false,
        };
    }

    /// <summary>
    /// The first active <paramref name="closures"/> lock covering
    /// (<paramref name="date"/>, <paramref name="caseId"/>, <paramref name="ownerId"/>), or
    /// <see langword="null"/> when nothing covers it. Pure: no clock, no DB, no statics.
    /// </summary>
    public static ActivityReportClosure? FindLock(
        DateOnly date,
        Guid? caseId,
        Guid? ownerId,
        IEnumerable<ActivityReportClosure> closures)
    {
        ArgumentNullException.ThrowIfNull(closures);

        // Closures are tested in enumeration order and the first match wins. When several closures
        // cover the same entry, the input order decides which one is returned.
        foreach (var closure in closures)
        {
            if (Covers(closure, date, caseId, ownerId))
            {
                return closure;
            }
        }

        return null;
    }

    /// <summary>
    /// Whether any active closure covers (<paramref name="date"/>, <paramref name="caseId"/>,
    /// <paramref name="ownerId"/>) — the bool shortcut over <see cref="FindLock"/>.
    /// </summary>
    public static bool IsLocked(
        DateOnly date,
        Guid? caseId,
        Guid? ownerId,
        IEnumerable<ActivityReportClosure> closures) =>
        FindLock(date, caseId, ownerId, closures) is not null;

    /// <summary>
    /// Whether a stored <paramref name="entry"/> is covered by any active closure, supplying the
    /// entry's own date + case (and an optional owner/user id).
    /// </summary>
    public static bool IsLocked(
        WorkTimeEntry entry,
        Guid? ownerId,
        IEnumerable<ActivityReportClosure> closures)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // The entry supplies only its date and case. The owner is passed in separately, so
        // worker-scope locks apply only when the caller gives an ownerId.
        return IsLocked(entry.Date, entry.CaseId, ownerId, closures);
    }

    /// <summary>
    /// Whether a reporting <paramref name="period"/> is <i>closed</i> for a requested
    /// (<paramref name="scope"/>, <paramref name="caseId"/>, <paramref name="workerId"/>) —
    /// i.e. an active closure of that scope (case scope matching <paramref name="caseId"/> for
    /// <see cref="ActivityReportScope.Case"/>; worker scope matching <paramref name="workerId"/>
    /// otherwise) covers <i>every</i> date the period spans.
    /// This is distinct from <see cref="CanClose"/>, which only checks whether a period has ended.
    /// </summary>
    public static bool IsPeriodClosed(
        ReportPeriod period,
        ActivityReportScope scope,
        Guid? caseId,
        Guid? workerId,
        IEnumerable<ActivityReportClosure> closures)
    {
        ArgumentNullException.ThrowIfNull(closures);

        // A total period is never reported as closed.
        if (period.IsTotal)
        {
            return false;
        }

        foreach (var closure in closures)
        {
            // This loop compares targets directly and does not reject Guid.Empty the way Covers
            // does. A null caseId or workerId matches a closure whose target is also null.
            if (!closure.IsActive)
            {
                continue;
            }

            // Any scope other than Case is treated as a worker request.
            var scopeMatches = scope switch
            {
                ActivityReportScope.Case => closure.Scope == ClosureScope.Case
                    && closure.CaseId == caseId,
                _ => closure.Scope == ClosureScope.Worker
                    && closure.WorkerUserId == workerId,
            };

            if (!scopeMatches)
            {
                continue;
            }

            // The stored start is expanded to its full period, so a year closure has the bounds
            // Jan 1 to Dec 31 whatever day was stored.
            var lockPeriod = PeriodOf(closure);

            // "Covers the requested period" is containment of the requested extent, not mere
            // overlap: a month-scoped lock does not cover the adjacent month merely because
            // their boundaries touch.
            if (lockPeriod.Start <= period.Start && lockPeriod.End >= period.End)
            {
                return true;
            }
        }

        return false;
    }
}
