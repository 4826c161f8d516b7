/*
 * Problem codes and state names for case delegations and activity-report exports. The problem
 * codes use dotted area prefixes like the rest of the contracts, while the CaseDelegationStates
 * values are plain lowercase words.
 */
using System.Collections.Immutable;

namespace GalneRen.Server.Contracts;

/// <summary>
/// InvalidTarget, SelfTarget, InvalidInterval, Overlapping and NotFound reappear in
/// StaffContactProblemCodes with different strings, so the class qualifier decides which code is
/// sent.
/// </summary>
public static class DelegationProblemCodes
{
    public const string InvalidTarget = "delegation.invalid_target";
    public const string SelfTarget = "delegation.self_target";
    public const string InvalidInterval = "delegation.invalid_interval";
    public const string TooLong = "delegation.too_long";
    public const string AlreadyExpired = "delegation.already_expired";
    public const string Overlapping = "delegation.overlapping";
    public const string NotFound = "delegation.not_found";
}

/// <summary>
/// The four states are bare lowercase strings rather than an enum, so they compare by exact text
/// and casing matters.
/// </summary>
public static class CaseDelegationStates
{
    public const string Scheduled = "scheduled";
    public const string Active = "active";
    public const string Revoked = "revoked";
    public const string Expired = "expired";
}

public static class ActivityReportExportProblemCodes
{
    public const string InvalidNumber = "report_export.invalid_number";
    public const string InvalidMetadata = "report_export.invalid_metadata";
    public const string HashMismatch = "report_export.hash_mismatch";
    public const string NumberConflict = "report_export.number_conflict";
    public const string CasePending = "report_export.case_pending";
    public const string EntriesPending = "report_export.entries_pending";
    public const string PrivateContent = "report_export.private_content";
    public const string Forbidden = "report_export.forbidden";
    public const string Rejected = "report_export.rejected";
}
