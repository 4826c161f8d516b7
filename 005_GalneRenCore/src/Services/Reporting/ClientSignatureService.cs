using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

public sealed class ClientSignatureService
{
    private IDataStore _store;
    private IClock _clock;

    public ClientSignatureService(IDataStore store, IClock clock)
    {
        _store = store;
        _clock = clock;
    }

    public async Task<string> BuildSummaryAsync(Guid caseId, Guid? appointmentId, IReadOnlyList<Guid> entryIds, CancellationToken ct = default)
    {
        List<WorkTimeEntry> entries = await LoadEntriesAsync(appointmentId, entryIds, ct).ConfigureAwait(false);

        return await BuildSummaryForAsync(caseId, appointmentId, entries, ct).ConfigureAwait(false);
    }

    private async Task<string> BuildSummaryForAsync(Guid caseId, Guid? appointmentId, List<WorkTimeEntry> entries, CancellationToken ct)
    {
        GalneRen.Core.Domain.Case? kase = await _store.Cases.GetAsync(caseId, ct).ConfigureAwait(false);
        GalneRen.Core.Domain.Appointment? appointment = appointmentId is { } id
            ? await _store.Appointments.GetAsync(id, ct).ConfigureAwait(false)
            : null;
        var types = (await ActivityTypeChoices.AllAsync(_store, ct).ConfigureAwait(false))
            .ToDictionary(t => t.Id, t => t.DisplayName);

        return SignatureSummary.Build(kase?.Alias, appointment, entries, types);
    }

    public async Task<ClientSignature> SignAsync(ClientSignatureDraft draft, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(draft);

        // The entries are loaded, summarised and recorded in one motion, from
        // the same place the client signed over. A prepared summary and a
        // separately loaded entry would otherwise be two different documents
        // behind one signature.
        List<WorkTimeEntry> entries = await LoadEntriesAsync(draft.AppointmentId, draft.WorkTimeEntryIds, ct)
            .ConfigureAwait(false);
        if (entries.Count == 0)
        {
            // No entries at all is reported as a changed summary, so a signature can never be
            // stored over nothing.
            throw new SignatureSummaryChangedException();
        }

        string summary = await BuildSummaryForAsync(draft.CaseId, draft.AppointmentId, entries, ct)
            .ConfigureAwait(false);

        // A draft without an expected summary skips this comparison and signs whatever summary was
        // just built.
        if (draft.ExpectedSummary is { } expected
            && !string.Equals(expected, summary, StringComparison.Ordinal))
        {
            throw new SignatureSummaryChangedException();
        }

        var signature = new ClientSignature
        {
            CaseId = draft.CaseId,
            AppointmentId = draft.AppointmentId,
            WorkTimeEntryId = entries.Count == 1 ? entries[0].Id : null,
            SignerName = draft.SignerName.Trim(),
            SignerRole = draft.SignerRole,
            SignedAt = _clock.Now,
            FileName = draft.FileName,
            SummaryText = summary,
            SummaryHash = SignatureSummary.Hash(summary, draft.ImageBytes.Span),
            // Proof of what is being attested. The check below proves the
            // document the client signed did not change; this records what
            // the document said, so it can be looked at again once time is
            // afterwards edited, split, re-assigned or removed.
            AttestedEntries = SignatureGuard.Attest(entries)
        };

        // The signature row and every pinned entry are written in one
        // transaction, and each entry is checked against the last read of it
        // inside that transaction. Pinning entries one by one from here
        // would let an edit that lands in between slip through under a stale
        // summary, and a failure part way through would leave time pinned
        // without the client signature that explains why.
        await _store.RunInTransactionAsync(tx =>
        {
            var pinned = new List<WorkTimeEntry>(entries.Count);
            foreach (WorkTimeEntry loaded in entries)
            {
                WorkTimeEntry? current = tx.Get<WorkTimeEntry>(loaded.Id);
                if (current is null || !IsUnchanged(loaded, current))
                {
                    throw new SignatureSummaryChangedException();
                }

                // These changes land on the transaction's copies, not on the loaded list, so a
                // rolled-back transaction leaves the caller's entries untouched.
                current.SignatureId = signature.Id;
                current.SignatureState = SignatureState.Signed;
                pinned.Add(current);
            }

            tx.Upsert(signature);
            foreach (WorkTimeEntry entry in pinned)
            {
                tx.Upsert(entry);
            }
        }, ct).ConfigureAwait(false);

        // Runs only after the transaction has committed, bringing the caller's loaded objects in
        // line with what was stored.
        foreach (WorkTimeEntry entry in entries)
        {
            entry.SignatureId = signature.Id;
            entry.SignatureState = SignatureState.Signed;
        }

        return signature;
    }

    // Identity alone does not prove nothing changed - the timestamp and the
    // fingerprint do. SignatureId is part of the predicate on purpose: an
    // entry already pointing at another signature is somebody else's work and
    // must never be re-pointed here.
    private static bool IsUnchanged(WorkTimeEntry loaded, WorkTimeEntry stored)
    {
        return stored.UpdatedAt == loaded.UpdatedAt
            && stored.SignatureId is null
            && stored.SignatureId == loaded.SignatureId
            && stored.SignatureState == loaded.SignatureState
            && string.Equals(
                SignatureGuard.Fingerprint(stored),
                SignatureGuard.Fingerprint(loaded),
                StringComparison.Ordinal);
    }

    public async Task DeclineAsync(Guid workTimeEntryId, CancellationToken ct = default)
    {
        // An unknown id is ignored rather than reported, so a repeated call is harmless.
        WorkTimeEntry? entry = await _store.WorkTimeEntries.GetAsync(workTimeEntryId, ct).ConfigureAwait(false);
        if (entry is null)
        {
            return;
        }

        // Declining clears the link to any signature without checking whether the entry was
        // signed, so a signed entry is unpinned too.
        entry.SignatureId = null;
        entry.SignatureState = SignatureState.Declined;
        await _store.WorkTimeEntries.UpsertAsync(entry, ct).ConfigureAwait(false);
    }

    public async Task ResetAsync(Guid workTimeEntryId, CancellationToken ct = default)
    {
        WorkTimeEntry? entry = await _store.WorkTimeEntries.GetAsync(workTimeEntryId, ct).ConfigureAwait(false);
        if (entry is null)
        {
            return;
        }

        entry.SignatureId = null;
        entry.SignatureState = SignatureState.NotSigned;
        await _store.WorkTimeEntries.UpsertAsync(entry, ct).ConfigureAwait(false);
    }

    private async Task<List<WorkTimeEntry>> LoadEntriesAsync(Guid? appointmentId, IReadOnlyList<Guid> entryIds, CancellationToken ct)
    {
        // Keyed by id, so an entry both on the appointment and named explicitly is summarised and
        // pinned once.
        var result = new Dictionary<Guid, WorkTimeEntry>();

        if (appointmentId is { } id)
        {
            IReadOnlyList<WorkTimeEntry> forAppointment = await _store.GetWorkTimeForAppointmentAsync(id, ct).ConfigureAwait(false);
            foreach (WorkTimeEntry entry in forAppointment)
            {
                result[entry.Id] = entry;
            }
        }

        foreach (Guid entryId in entryIds)
        {
            // Entries already loaded through the appointment are not fetched a second time.
            if (result.ContainsKey(entryId))
            {
                continue;
            }

            WorkTimeEntry? entry = await _store.WorkTimeEntries.GetAsync(entryId, ct).ConfigureAwait(false);
            // An id that no longer resolves is dropped silently; if every id is gone, SignAsync
            // rejects the draft.
            if (entry is not null)
            {
                result[entry.Id] = entry;
            }
        }

        // Entries without a start time sort first within their date.
        return result.Values
            .OrderBy(e => e.Date)
            .ThenBy(e => e.StartTime ?? TimeOnly.MinValue)
            .ToList();
    }
}
