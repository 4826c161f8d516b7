/*
 * Pairs a case id with a recipient name and optional entry ids.
 */
namespace GalneRen.Core.Services.Reporting;

public sealed record class ActivityReportSnapshotCaseRecipient(
    Guid CaseId,
    string RecipientName,
    IReadOnlyList<Guid>? EntryIds = null
);
