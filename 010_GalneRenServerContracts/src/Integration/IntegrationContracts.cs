/*
 * Fixes the string vocabulary of the integration interface: permission scopes, error codes and
 * event type names, plus a generic page of results and a link record. The scope constants are
 * grouped into static arrays for the whole set, the write scopes and the scopes touching personal
 * data, and IsKnown checks a string against the whole set. Each All array is a literal list, so it
 * must be extended by hand whenever a constant is added, since nothing derives it from the
 * constants.
 */
namespace GalneRen.Server.Contracts.Integration;

public static class IntegrationScopes
{
    /// <summary>
    /// Every scope constant below starts with this text, colon included, while the error codes use
    /// a dot after "integration" instead.
    /// </summary>
    public const string Prefix = "integration:";

    public const string CasesRead = "integration:cases.read";
    public const string CasesWrite = "integration:cases.write";
    public const string Sensitive = "integration:sensitive";
    public const string PersonsRead = "integration:persons.read";
    public const string DocumentsRead = "integration:documents.read";
    public const string DocumentsWrite = "integration:documents.write";
    public const string AppointmentsWrite = "integration:appointments.write";
    public const string TimeRead = "integration:time.read";
    public const string BillingRead = "integration:billing.read";
    public const string CatalogsRead = "integration:catalogs.read";
    public const string CatalogsWrite = "integration:catalogs.write";
    public const string DirectoryRead = "integration:directory.read";
    public const string ChangesRead = "integration:changes.read";
    public const string InboxRead = "integration:inbox.read";

    /// <summary>
    /// Holds each of the fourteen scope constants once; a scope left out of this list makes IsKnown
    /// return false for it.
    /// </summary>
    public static readonly string[] All =
    {
        CasesRead, CasesWrite, Sensitive, PersonsRead, DocumentsRead, DocumentsWrite,
        AppointmentsWrite, TimeRead, BillingRead, CatalogsRead, CatalogsWrite,
        DirectoryRead, ChangesRead, InboxRead
    };

    /// <summary>
    /// The four scopes whose names end in ".write"; Sensitive is not counted here.
    /// </summary>
    public static readonly string[] Writing =
    {
        CasesWrite, DocumentsWrite, AppointmentsWrite, CatalogsWrite
    };

    /// <summary>
    /// Nine scopes, both reading and writing ones; the billing, catalog, directory and inbox scopes
    /// are not in it.
    /// </summary>
    public static readonly string[] PersonalData =
    {
        CasesRead, Sensitive, PersonsRead, DocumentsRead, DocumentsWrite,
        CasesWrite, AppointmentsWrite, TimeRead, ChangesRead
    };

    /// <summary>
    /// Exact, case-sensitive match against All: "integration:cases.read" is known, while
    /// "Integration:Cases.Read" or the bare Prefix is not.
    /// </summary>
    public static bool IsKnown(string scope) => All.Contains(scope, StringComparer.Ordinal);
}

/// <summary>
/// Stable machine-readable codes, each "integration." followed by a snake_case name.
/// </summary>
public static class IntegrationErrorCodes
{
    public const string ScopeMissing = "integration.scope_missing";
    public const string AreaDenied = "integration.area_denied";
    public const string IpDenied = "integration.ip_denied";
    public const string ClientInactive = "integration.client_inactive";
    public const string ClientExpired = "integration.client_expired";
    public const string LicenseRequired = "integration.license_required";
    public const string NotFound = "integration.not_found";
    public const string CursorInvalid = "integration.cursor_invalid";
    public const string CursorExpired = "integration.cursor_expired";
    public const string RateLimited = "integration.rate_limited";
    public const string InboundDisabled = "integration.inbound_disabled";
    public const string FieldGroupDenied = "integration.field_group_denied";
    public const string PayloadInvalid = "integration.payload_invalid";
    public const string FileTooLarge = "integration.file_too_large";
    public const string MimeTypeDenied = "integration.mime_type_denied";
    public const string MalwareDetected = "integration.malware_detected";
    public const string PreconditionRequired = "integration.precondition_required";
    public const string PreconditionFailed = "integration.precondition_failed";
    public const string IdempotencyKeyRequired = "integration.idempotency_key_required";
    public const string IdempotencyConflict = "integration.idempotency_conflict";
    public const string InboundConflict = "integration.inbound_conflict";
    public const string InboundQuotaExceeded = "integration.inbound_quota_exceeded";
    public const string WithdrawDenied = "integration.withdraw_denied";
    public const string CaseNotWritable = "integration.case_not_writable";

    /// <summary>
    /// Lists each of the twenty-four codes above once, in declaration order.
    /// </summary>
    public static readonly string[] All =
    {
        ScopeMissing, AreaDenied, IpDenied, ClientInactive, ClientExpired, LicenseRequired, NotFound,
        CursorInvalid, CursorExpired, RateLimited, InboundDisabled, FieldGroupDenied,
        PayloadInvalid, FileTooLarge, MimeTypeDenied, MalwareDetected,
        PreconditionRequired, PreconditionFailed, IdempotencyKeyRequired, IdempotencyConflict,
        InboundConflict, InboundQuotaExceeded, WithdrawDenied, CaseNotWritable
    };
}

public static class IntegrationEventTypes
{
    /// <summary>
    /// Each event type is this prefix plus a dotted name, e.g. CaseClosed is
    /// "de.galneren.case.closed".
    /// </summary>
    public const string Prefix = "de.galneren.";

    /// <summary>
    /// Built by const concatenation, so each name is a compile-time constant usable in switch cases
    /// and attribute arguments.
    /// </summary>
    public const string CaseCreated = Prefix + "case.created";
    public const string CaseUpdated = Prefix + "case.updated";
    public const string CaseClosed = Prefix + "case.closed";
    public const string DocumentFinalized = Prefix + "document.finalized";
    public const string ActivityReportClosed = Prefix + "activity_report.closed";
    public const string CaseErasureRequested = Prefix + "case.erasure_requested";
    public const string InboundAccepted = Prefix + "inbound.accepted";
    public const string InboundRejected = Prefix + "inbound.rejected";
    public const string InboundConflict = Prefix + "inbound.conflict";
    public const string Test = Prefix + "test";

    /// <summary>
    /// All ten event types, Test included.
    /// </summary>
    public static readonly string[] All =
    {
        CaseCreated, CaseUpdated, CaseClosed, DocumentFinalized, ActivityReportClosed,
        CaseErasureRequested, InboundAccepted, InboundRejected, InboundConflict, Test
    };
}

/// <summary>
/// One page of results: a read-only item list and a cursor string that may be null.
/// </summary>
public sealed record IntegrationPage<T>(IReadOnlyList<T> Items, string? NextCursor);

public sealed record IntegrationLink(string Href);
