/*
 * Problem codes for rejected period-closure requests. Each value carries the "closure." prefix,
 * which keeps it distinct from codes in the other problem-code classes, such as the "time." ones.
 */
using System.Collections.Immutable;

namespace GalneRen.Server.Contracts;

public static class ClosureProblemCodes
{
    public const string CurrentPeriod = "closure.current_period";
    public const string FuturePeriod = "closure.future_period";
    public const string UnsupportedKind = "closure.unsupported_kind";
    public const string MissingTarget = "closure.missing_target";
    public const string AlreadyClosed = "closure.already_closed";
    public const string NotFound = "closure.not_found";
    public const string NotClosed = "closure.not_closed";
    public const string ReasonRequired = "closure.reason_required";
    public const string LeadScopeRequired = "closure.lead_scope_required";
    public const string SnapshotTooLarge = "closure.snapshot_too_large";
}
