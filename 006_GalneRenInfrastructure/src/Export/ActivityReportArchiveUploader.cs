using System.Net.Http;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// One upload pass — the reason of a retry and for the surface is always visible: how many copies made it
/// up, how many were dropped permanently (unknown case / creator-only, malformed hash), and how many had
/// to wait (network, 429, server down).
/// </summary>
public sealed record ActivityReportArchiveRunResult(int Uploaded, int Dropped, int Deferred);

/// <summary>
/// Uploads the cast-approved frozen PDFs/XLSX copies from <see cref="ActivityReportExportJournal"/> to the
/// common server only, never to the local-only archive root. Every file gets a fixed and opaque server key
/// <c>{caseId|worker/{workerId}}/activity-report-exports/{number}/{format}.{ext}</c>, so a resend is always
/// the same request and the server's conflict rule is enough for duplicate protection.
/// <para>The upload picks the <b>pending BLOB</b> out of the journal, never the mutable compatibility
/// file: the frozen snapshot must not slide forward if the case is saved again before the upload finishes.
/// Recorded files without a pending BLOB are done work; after a drain the copy lives only in the protected
/// rotation archive (<c>OpenArchive</c>).</para>
/// <para>The pending BLOB is released on success <i>and</i> on a <b>permanent</b> failure (wrong format, file too
/// big, case has disappeared in the meantime), so a stuck copy does not pin
/// draining rotations; the <c>FailureCode</c> field is the surface's why. Transient failures (network, 429,
/// server 5xx) only log an attempt — the copy is retried on the next trigger. Such a code never contains
/// data/case content, only the fixed <c>report_export.*</c> names.</para>
/// <para>Case keys: for private cases and personal reports the server only accepts an upload from
/// <b>participants</b> — it never stores the worker's path/content beyond that. If the case-participant call
/// fails for a local-only case, the upload is skipped then (fails safe); the case may appear remotely shared
/// later. Personal files without a case use the worker's own key and need no membership.</para>
/// <para>The server stores the manifest policy: the server key never leads to archive delete locally, and
/// only an explicitly retained local copy goes up as <c>RetainArchived</c>.</para>
/// </summary>
public sealed class ActivityReportArchiveUploader
{
    /// <summary>The case no longer exists locally — an upload to its key would only leave an empty,
    /// undescribed folder behind; the copy is dropped.</summary>
    public const string CaseRemovedCode = "report_export.case_removed";

    private readonly ActivityReportExportJournal _journal;
    private readonly IDataStore _store;
    private readonly Action<Exception, string>? _diagnostics;

    public ActivityReportArchiveUploader(
        ActivityReportExportJournal journal,
        IDataStore store,
        Action<Exception, string>? diagnostics = null)
    {
        _journal = journal;
        _store = store;
        _diagnostics = diagnostics;
    }

    /// <summary>
    /// Sends every still pending copy up; it is always safe to call — already uploaded copies, copies whose
    /// case is local-only and unknown, and lost pending BLOBs are counted but not attempted.
    /// </summary>
    public async Task<ActivityReportArchiveRunResult> UploadPendingAsync(
        IServerApiClient api,
        CancellationToken ct = default)
    {
        // Sync off means nothing is read or attempted, so every pending copy keeps its BLOB and
        // the result is all zeros.
        WorkspaceSettings settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
        if (settings.ServerBinding != ServerBindingState.Bound)
        {
            return new ActivityReportArchiveRunResult(0, 0, 0);
        }

        ActivityReportExportJournalState state = await _journal.LoadAsync(ct).ConfigureAwait(false);
        // Tasks only attempt a copy a pending BLOB still belongs to: copies that already have their own
        // entry (a device that recorded the file locally itself) are done work, and copies whose pending
        // BLOB is lost (the journal was copied without the archive) are counted as what they are — there
        // is nothing worth sending.
        List<Outcome> outcomes = new();
        int uploaded = 0;
        int dropped = 0;
        int deferred = 0;
        foreach (ActivityReportExportJournalEntry entry in state.Entries)
        {
            // A file that already has UploadedAt is skipped even if its PendingBlob path is still
            // set, so a copy is never sent twice from this loop.
            foreach (ActivityReportExportJournalFile file in
                entry.Files.Where(f => f.PendingBlob is not null && f.UploadedAt is null))
            {
                ct.ThrowIfCancellationRequested();
                string pendingPath = file.PendingBlob!;

                // A removed local case is checked before any server call, so such copies are
                // dropped without network traffic and without touching the file.
                bool caseKnown = await CasesStillPresentAsync(entry, ct).ConfigureAwait(false);
                if (!caseKnown)
                {
                    outcomes.Add(new Outcome(entry.Id, file.Format, null, CaseRemovedCode, DropPending: true));
                    dropped++;
                    continue;
                }

                CasePrivacy privacy = await CheckCasePrivacyAsync(api, entry, ct).ConfigureAwait(false);
                // Unknown privacy adds no Outcome, so Attempts is not bumped and the pending BLOB
                // stays for the next run.
                if (privacy == CasePrivacy.Unknown)
                {
                    // The case may appear remotely later — the copy waits for the next trigger.
                    deferred++;
                    continue;
                }

                try
                {
                    // The whole file is read into memory and then Base64-encoded, so the request
                    // carries about 4/3 of the file size; a 3 MB file becomes 4 MB of text.
                    byte[] bytes = await _journal.ReadPendingAsync(pendingPath, ct).ConfigureAwait(false);
                    ActivityReportExportUploadRequest request = Request(entry, file, bytes);
                    ActivityReportExportUploadResponse response =
                        await api.ArchiveActivityReportExportAsync(request, ct).ConfigureAwait(false);
                    outcomes.Add(new Outcome(entry.Id, file.Format, DateTimeOffset.UtcNow, null, DropPending: true));
                    uploaded++;
                }
                catch (SyncApiException ex) when (IsPermanent(ex))
                {
                    outcomes.Add(new Outcome(entry.Id, file.Format, null, ex.Code, DropPending: true));
                    dropped++;
                }
                catch (SyncApiException)
                {
                    // A SyncApiException that IsPermanent rejects, such as 429, 5xx, or a
                    // "case_pending" 409, keeps the BLOB and only counts an attempt.
                    outcomes.Add(new Outcome(entry.Id, file.Format, null, null, DropPending: false));
                    deferred++;
                }
                catch (HttpRequestException)
                {
                    // No internet connection — the copy is sent on the next trigger.
                    outcomes.Add(new Outcome(entry.Id, file.Format, null, null, DropPending: false));
                    deferred++;
                }
                catch (IOException)
                {
                    // No local copy (the pending BLOB was deleted) — nothing worth sending.
                    outcomes.Add(new Outcome(entry.Id, file.Format, null, null, DropPending: true));
                    dropped++;
                }
            }
        }

        // With no outcomes the journal is not rewritten, so deferral by privacy alone leaves the
        // journal untouched.
        if (outcomes.Count == 0)
        {
            return new ActivityReportArchiveRunResult(uploaded, dropped, deferred);
        }

        // Deletes happen only after the save commits: if saving fails, the pending BLOB survives and the
        // copy is uploaded again — not "lost".
        List<string> obsolete = new();
        // The journal is reloaded inside UpdateAsync and matched by Id and Format, so entries
        // changed since LoadAsync are updated instead of overwritten.
        await _journal.UpdateAsync(current =>
        {
            foreach (Outcome outcome in outcomes)
            {
                ActivityReportExportJournalEntry? entry = current.Entries.FirstOrDefault(e => e.Id == outcome.EntryId);
                ActivityReportExportJournalFile? file = entry?.Files.FirstOrDefault(f =>
                    string.Equals(f.Format, outcome.Format, StringComparison.Ordinal));
                // An entry or file removed between load and update is skipped; its outcome is
                // lost, and any BLOB it had is not deleted here.
                if (file is null)
                {
                    continue;
                }

                if (!outcome.DropPending)
                {
                    file.Attempts++;
                    continue;
                }

                // Only BLOB paths cleared in this update are queued for deletion, so a path is
                // deleted only after the journal no longer points to it.
                if (file.PendingBlob is { } pendingPath)
                {
                    obsolete.Add(pendingPath);
                    file.PendingBlob = null;
                }

                // On success FailureCode becomes null, and on a permanent failure UploadedAt
                // becomes null, so each file ends with at most one of them set.
                file.UploadedAt = outcome.UploadedAt;
                file.FailureCode = outcome.FailureCode;
                file.Attempts++;
            }

            return true;
        }, ct).ConfigureAwait(false);

        // Files are deleted only after UpdateAsync returns; if it throws, the BLOBs are kept and
        // the copies are attempted again.
        foreach (string path in obsolete)
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
                // Pending BLOB is no longer in the journal, so it never leads to an upload.
            }
        }

        return new ActivityReportArchiveRunResult(uploaded, dropped, deferred);
    }

    private enum CasePrivacy
    {
        Shared,
        Private,
        Unknown
    }

    /// <summary>
    /// For a case key the owner only chooses between "family" and "private" — the server decides the
    /// rest: a file can only go to a case the worker is a participant of (no membership → resend is
    /// silently dropped). Personal copies use the worker's own key. If we cannot tell whether
    /// the participant list is private, the copy is not sent now — it will be retried later.
    /// </summary>
    private async Task<CasePrivacy> CheckCasePrivacyAsync(
        IServerApiClient api,
        ActivityReportExportJournalEntry entry,
        CancellationToken ct)
    {
        foreach (Guid caseId in CaseIdsOf(entry))
        {
            try
            {
                IReadOnlyList<CaseParticipantDto> participants = await api
                    .GetCaseParticipantsAsync(caseId, ct).ConfigureAwait(false);
                // An empty participant list counts as Unknown rather than Shared, so the copy is
                // deferred instead of sent.
                if (participants.Count == 0)
                {
                    // No members view — a local-only case or an older server: nothing is sent.
                    return CasePrivacy.Unknown;
                }

                // One private case among the report's cases is enough to make the whole report
                // Private.
                if (participants.Any(p => p.CaseIsPrivate))
                {
                    return CasePrivacy.Private;
                }
            }
            catch (Exception ex) when (ex is SyncApiException or HttpRequestException or NotSupportedException)
            {
                _diagnostics?.Invoke(ex, "ActivityReportArchive.CasePrivacy");
                return CasePrivacy.Unknown;
            }
        }

        // A report with no case ids at all ends up here, so a personal file counts as Shared
        // without any server call.
        return CasePrivacy.Shared;
    }

    /// <summary>
    /// The whole activity report lives with <b>all</b> its cases: a file stays an orphan as long as one
    /// of them has not reached the server, so an upload is considered only when all of them have.
    /// </summary>
    private static IEnumerable<Guid> CaseIdsOf(ActivityReportExportJournalEntry entry)
        => entry.CaseIds.Append(entry.CaseId ?? Guid.Empty).Where(id => id != Guid.Empty).Distinct();

    /// <summary>All the report's cases still present in the local case register; that fails safe so
    /// the report is not built before any of them has its local record.</summary>
    private async Task<bool> CasesStillPresentAsync(
        ActivityReportExportJournalEntry entry,
        CancellationToken ct)
    {
        foreach (Guid caseId in CaseIdsOf(entry))
        {
            if (await _store.Cases.GetAsync(caseId, ct).ConfigureAwait(false) is null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A permanent failure: the server rejects this resend as is (format, size, rotation, creator rights,
    /// or the same number with different content), so keeping the pending BLOB only repeats the failure.
    /// Transient ones (429, 5xx) are not counted here — <see cref="SyncApiException.StatusCode"/> is what
    /// distinguishes them, not the error text.
    /// </summary>
    private static bool IsPermanent(SyncApiException ex) => ex.StatusCode switch
    {
        413 or 422 => true,
        403 or 409 => ex.Code is { } code
            && code.StartsWith("report_export.", StringComparison.Ordinal)
            && !string.Equals(code, "report_export.case_pending", StringComparison.Ordinal)
            && !string.Equals(code, "report_export.entries_pending", StringComparison.Ordinal),
        _ => false
    };

    private static ActivityReportExportUploadRequest Request(
        ActivityReportExportJournalEntry entry,
        ActivityReportExportJournalFile file,
        byte[] bytes) => new()
    {
        Number = entry.Number,
        Version = entry.Version,
        PreviousNumber = entry.PreviousNumber,
        Format = file.Format,
        FileName = file.FileName,
        MimeType = file.MimeType,
        WorkerScope = entry.WorkerScope,
        CaseId = entry.CaseId,
        WorkerId = entry.WorkerId,
        PeriodKey = entry.PeriodKey,
        PeriodStart = entry.PeriodStart,
        PeriodEnd = entry.PeriodEnd,
        CaseIds = entry.CaseIds,
        EntryIds = entry.EntryIds,
        ContentSha256 = entry.ContentSha256,
        FileSha256 = file.FileSha256,
        ExportedAt = entry.ExportedAt,
        IsDraft = entry.IsDraft,
        Source = entry.Source,
        ContentBase64 = Convert.ToBase64String(bytes)
    };

    /// <summary>
    /// DropPending set to false means only Attempts is bumped; set to true, the BLOB is released
    /// and UploadedAt and FailureCode are overwritten.
    /// </summary>
    private sealed record Outcome(
        Guid EntryId,
        string Format,
        DateTimeOffset? UploadedAt,
        string? FailureCode,
        bool DropPending);
}
