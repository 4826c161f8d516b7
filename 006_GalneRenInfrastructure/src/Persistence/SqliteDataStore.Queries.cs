/*
 * Implements the store's filtered reads, its full-text search and its cascading deletes. Most
 * reads pass a WHERE fragment over indexed columns, with ids as strings and enum values as
 * integers, and sort by IndexKey. Filters on data that has no column of its own load the rows and
 * filter in memory. SearchAsync loads every row of several kinds and matches the decrypted fields.
 * Each cascade checks the schema guard, takes a write lease from the encryption service and runs
 * all its deletes in one transaction through chunked IN-list helpers.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using SQLite;

namespace GalneRen.Infrastructure.Persistence;

/// <summary>
/// Die gefilterten Lesezugriffe, die Suche und die Löschkaskaden. Gefiltert wird über die
/// Index-Spalten (Fall, Eltern, Ordnungsschlüssel, Status, Flag); alle Werte gehen als Parameter
/// in die Abfrage.
/// </summary>
public sealed partial class SqliteDataStore
{
    /// <summary>
    /// These are shared WHERE fragments. The single parameter is the Guid's string form, compared
    /// as text against CaseId or ParentId.
    /// </summary>
    private const string ByCase = "WHERE CaseId = ? ORDER BY IndexKey";
    private const string ByParent = "WHERE ParentId = ? ORDER BY IndexKey";

    /// <summary>
    /// Range bounds below are built with EntityMaps.DateKey, so a change to that format changes
    /// what every date range matches.
    /// </summary>
    private static string DateKey(DateOnly d) => EntityMaps.DateKey(d);

    /// <summary>
    /// When archived cases are left out, only the Archived status is excluded by its integer value.
    /// Every other status is returned.
    /// </summary>
    public async Task<IReadOnlyList<Case>> GetCasesAsync(bool includeArchived, CancellationToken ct = default)
        => includeArchived
            ? await _cases.QueryAsync("ORDER BY IndexKey").ConfigureAwait(false)
            : await _cases.QueryAsync("WHERE Status <> ? ORDER BY IndexKey", (int)CaseStatus.Archived).ConfigureAwait(false);

    public Task<IReadOnlyList<Person>> GetPersonsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _persons.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<Household>> GetHouseholdsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _households.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<PhoneContact>> GetPhonesForPersonAsync(Guid personId, CancellationToken ct = default)
        => _phoneContacts.QueryAsync(ByParent, personId.ToString());

    public Task<IReadOnlyList<EmailContact>> GetEmailsForPersonAsync(Guid personId, CancellationToken ct = default)
        => _emailContacts.QueryAsync(ByParent, personId.ToString());

    /// <summary>
    /// A single day is the range from that day to itself, which becomes keys from day D up to, but
    /// not including, day D+1.
    /// </summary>
    public Task<IReadOnlyList<Appointment>> GetAppointmentsForDateAsync(DateOnly date, CancellationToken ct = default)
        => GetAppointmentsInRangeAsync(date, date, ct);

    /// <summary>
    /// The index key starts with the local start date, so a day range is a text range from the
    /// first day up to (not including) the day after the last.
    /// </summary>
    public Task<IReadOnlyList<Appointment>> GetAppointmentsInRangeAsync(DateOnly start, DateOnly end, CancellationToken ct = default)
        => _appointments.QueryAsync("WHERE IndexKey >= ? AND IndexKey < ? ORDER BY IndexKey",
            DateKey(start), DateKey(end.AddDays(1)));

    public Task<IReadOnlyList<Appointment>> GetAppointmentsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _appointments.QueryAsync(ByCase, caseId.ToString());

    /// <summary>
    /// Only planned appointments are read. The SQL bound uses the key of the local instant, so an
    /// appointment starting exactly then passes the &gt;= filter but is dropped by the strict &gt;
    /// in memory. MinBy picks the earliest remaining start and returns null when none is left.
    /// </summary>
    public async Task<Appointment?> GetNextAppointmentAsync(DateTimeOffset after, CancellationToken ct = default)
    {
        // Stored starts are local wall-clock times, so the instant is read on the local clock.
        var local = after.ToLocalTime().DateTime;
        var planned = await _appointments.QueryAsync("WHERE Status = ? AND IndexKey >= ? ORDER BY IndexKey",
            (int)AppointmentState.Planned, EntityMaps.DateTimeKey(local)).ConfigureAwait(false);
        return planned.Where(a => a.PlannedStartLocal > local).MinBy(a => a.PlannedStartLocal);
    }

    /// <summary>Ended appointments whose documentation is still missing.</summary>
    public Task<IReadOnlyList<Appointment>> GetOpenFollowUpsAsync(CancellationToken ct = default)
        => _appointments.QueryAsync("WHERE Status = ? AND Flag = 0 ORDER BY IndexKey", (int)AppointmentState.Ended);

    /// <summary>
    /// If several appointments are running, the one with the lowest index key is returned. If none
    /// is running, the result is null.
    /// </summary>
    public async Task<Appointment?> GetRunningAppointmentAsync(CancellationToken ct = default)
        => (await _appointments.QueryAsync("WHERE Status = ? ORDER BY IndexKey", (int)AppointmentState.Running)
            .ConfigureAwait(false)).FirstOrDefault();

    public Task<IReadOnlyList<Appointment>> GetAppointmentsForSeriesAsync(Guid seriesId, CancellationToken ct = default)
        => _appointments.QueryAsync(ByParent, seriesId.ToString());

    public Task<IReadOnlyList<WorkTimeEntry>> GetWorkTimeForAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
        => _workTimeEntries.QueryAsync(ByParent, appointmentId.ToString());

    /// <summary>
    /// This read has no ORDER BY, so participants come back in whatever order SQLite returns.
    /// </summary>
    public Task<IReadOnlyList<AppointmentParticipant>> GetParticipantsForAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
        => _appointmentParticipants.QueryAsync("WHERE ParentId = ?", appointmentId.ToString());

    public Task<IReadOnlyList<TimelineMarker>> GetMarkersForAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
        => _timelineMarkers.QueryAsync(ByParent, appointmentId.ToString());

    /// <summary>
    /// When done tasks are left out, only the Done status is excluded; every other state stays.
    /// </summary>
    public Task<IReadOnlyList<WorkTask>> GetAllTasksAsync(bool includeDone, CancellationToken ct = default)
        => includeDone
            ? _tasks.QueryAsync("ORDER BY IndexKey")
            : _tasks.QueryAsync("WHERE Status <> ? ORDER BY IndexKey", (int)WorkTaskStatus.Done);

    public Task<IReadOnlyList<WorkTask>> GetTasksForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _tasks.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<Goal>> GetGoalsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _goals.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<GoalStep>> GetStepsForGoalAsync(Guid goalId, CancellationToken ct = default)
        => _goalSteps.QueryAsync(ByParent, goalId.ToString());

    public Task<IReadOnlyList<GoalProgressEntry>> GetProgressForGoalAsync(Guid goalId, CancellationToken ct = default)
        => _goalProgress.QueryAsync(ByParent, goalId.ToString());

    public Task<IReadOnlyList<Agreement>> GetAgreementsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _agreements.QueryAsync(ByCase, caseId.ToString());

    /// <summary>
    /// Only open and in-progress agreements are returned. Each status goes in as its own integer
    /// parameter.
    /// </summary>
    public Task<IReadOnlyList<Agreement>> GetOpenAgreementsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _agreements.QueryAsync("WHERE CaseId = ? AND Status IN (?, ?) ORDER BY IndexKey",
            caseId.ToString(), (int)AgreementStatus.Open, (int)AgreementStatus.InProgress);

    public Task<IReadOnlyList<Documentation>> GetDocumentationsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _documentations.QueryAsync(ByCase, caseId.ToString());

    /// <summary>
    /// When an appointment has several documentations, only the first by index key is returned.
    /// </summary>
    public async Task<Documentation?> GetDocumentationForAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
        => (await _documentations.QueryAsync(ByParent, appointmentId.ToString()).ConfigureAwait(false)).FirstOrDefault();

    public Task<IReadOnlyList<DocumentationSection>> GetSectionsForDocumentationAsync(Guid documentationId, CancellationToken ct = default)
        => _documentationSections.QueryAsync(ByParent, documentationId.ToString());

    /// <summary>
    /// Without a case id the same date bounds cover every case. Both bounds are compared
    /// inclusively against the date keys.
    /// </summary>
    public Task<IReadOnlyList<Trip>> GetTripsInRangeAsync(DateOnly start, DateOnly end, Guid? caseId, CancellationToken ct = default)
        => caseId is { } id
            ? _trips.QueryAsync("WHERE IndexKey >= ? AND IndexKey <= ? AND CaseId = ? ORDER BY IndexKey", DateKey(start), DateKey(end), id.ToString())
            : _trips.QueryAsync("WHERE IndexKey >= ? AND IndexKey <= ? ORDER BY IndexKey", DateKey(start), DateKey(end));

    public Task<IReadOnlyList<WorkTimeEntry>> GetWorkTimeInRangeAsync(DateOnly start, DateOnly end, Guid? caseId, CancellationToken ct = default)
        => caseId is { } id
            ? _workTimeEntries.QueryAsync("WHERE IndexKey >= ? AND IndexKey <= ? AND CaseId = ? ORDER BY IndexKey", DateKey(start), DateKey(end), id.ToString())
            : _workTimeEntries.QueryAsync("WHERE IndexKey >= ? AND IndexKey <= ? ORDER BY IndexKey", DateKey(start), DateKey(end));

    public Task<IReadOnlyList<WorkTimeEntry>> GetWorkTimeForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _workTimeEntries.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<Trip>> GetTripsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _trips.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<TemplateSection>> GetSectionsForTemplateAsync(Guid templateId, CancellationToken ct = default)
        => _templateSections.QueryAsync(ByParent, templateId.ToString());

    public Task<IReadOnlyList<TemplateText>> GetTemplateTextsAsync(CancellationToken ct = default)
        => _templateTexts.QueryAsync("ORDER BY IndexKey");

    /// <summary>
    /// System templates are picked by scope, which this table keeps in its Status column.
    /// </summary>
    public Task<IReadOnlyList<TemplateText>> GetSystemTemplateTextsAsync(CancellationToken ct = default)
        => _templateTexts.QueryAsync("WHERE Status = ? ORDER BY IndexKey", (int)TemplateScope.System);

    public Task<IReadOnlyList<AudioMemo>> GetAudioMemosForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _audioMemos.QueryAsync(ByCase, caseId.ToString());

    /// <summary>
    /// General memos are the ones with no case.
    /// </summary>
    public Task<IReadOnlyList<AudioMemo>> GetGeneralAudioMemosAsync(CancellationToken ct = default)
        => _audioMemos.QueryAsync("WHERE CaseId IS NULL ORDER BY IndexKey");

    public Task<IReadOnlyList<Sketch>> GetSketchesForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _sketches.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<Sketch>> GetGeneralSketchesAsync(CancellationToken ct = default)
        => _sketches.QueryAsync("WHERE CaseId IS NULL ORDER BY IndexKey");

    public Task<IReadOnlyList<MediaItem>> GetMediaForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _media.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<MediaItem>> GetMediaForAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
        => _media.QueryAsync(ByParent, appointmentId.ToString());

    /// <summary>
    /// General media belong neither to a case nor to a parent record.
    /// </summary>
    public Task<IReadOnlyList<MediaItem>> GetGeneralMediaAsync(CancellationToken ct = default)
        => _media.QueryAsync("WHERE CaseId IS NULL AND ParentId IS NULL ORDER BY IndexKey");

    public Task<IReadOnlyList<StoredDocument>> GetStoredDocumentsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _storedDocuments.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<StoredDocument>> GetStoredDocumentsForAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
        => _storedDocuments.QueryAsync(ByParent, appointmentId.ToString());

    public Task<IReadOnlyList<StoredDocument>> GetAllStoredDocumentsAsync(CancellationToken ct = default)
        => _storedDocuments.QueryAsync("ORDER BY IndexKey");

    public Task<IReadOnlyList<DocumentTemplate>> GetDocxTemplatesAsync(CancellationToken ct = default)
        => _docxTemplates.QueryAsync("ORDER BY IndexKey");

    public Task<IReadOnlyList<InstitutionReference>> GetInstitutionsAsync(CancellationToken ct = default)
        => _institutions.AllAsync(ct);

    /// <summary>An institution may hold several roles; only the first sits in a column, so the rest is checked in memory.</summary>
    public async Task<IReadOnlyList<InstitutionReference>> GetInstitutionsByTypeAsync(InstitutionType type, CancellationToken ct = default)
        => (await _institutions.AllAsync(ct).ConfigureAwait(false)).Where(i => i.Types.Contains(type)).ToList();

    public Task<IReadOnlyList<CaseMeasure>> GetMeasuresForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _measures.QueryAsync(ByCase, caseId.ToString());

    public Task<IReadOnlyList<MeasureCatalogEntry>> GetMeasureCatalogAsync(CancellationToken ct = default)
        => _measureCatalog.QueryAsync("ORDER BY IndexKey");

    public Task<IReadOnlyList<ActivityType>> GetActivityTypesAsync(CancellationToken ct = default)
        => _activityTypes.QueryAsync("ORDER BY IndexKey");

    public Task<IReadOnlyList<RateAgreement>> GetRateAgreementsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _rateAgreements.QueryAsync(ByCase, caseId.ToString());

    /// <summary>The measure link has no column of its own, so agreements are filtered after decryption.</summary>
    public async Task<IReadOnlyList<RateAgreement>> GetRateAgreementsForMeasureAsync(Guid measureId, CancellationToken ct = default)
        => (await _rateAgreements.QueryAsync("ORDER BY IndexKey").ConfigureAwait(false))
            .Where(a => a.CaseMeasureId == measureId).ToList();

    public Task<IReadOnlyList<ServiceRateItem>> GetRateItemsForAgreementAsync(Guid agreementId, CancellationToken ct = default)
        => _serviceRateItems.QueryAsync(ByParent, agreementId.ToString());

    public Task<IReadOnlyList<ClientSignature>> GetSignaturesForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _clientSignatures.QueryAsync(ByCase, caseId.ToString());

    /// <summary>
    /// The parent column prefers the appointment, so signatures of an appointment are found
    /// there; the appointment id is checked again because a work-time signature shares the column.
    /// </summary>
    public async Task<IReadOnlyList<ClientSignature>> GetSignaturesForAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
        => (await _clientSignatures.QueryAsync(ByParent, appointmentId.ToString()).ConfigureAwait(false))
            .Where(s => s.AppointmentId == appointmentId).ToList();

    public Task<IReadOnlyList<HelpPlanReview>> GetReviewsForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _helpPlanReviews.QueryAsync(ByCase, caseId.ToString());

    /// <summary>A closed period is active until it is reopened.</summary>
    public Task<IReadOnlyList<ActivityReportClosure>> GetActiveClosuresAsync(CancellationToken ct = default)
        => _activityReportClosures.QueryAsync("WHERE Status = ? ORDER BY IndexKey", (int)ClosureState.Closed);

    public Task<IReadOnlyList<ActivityReportClosure>> GetClosuresForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _activityReportClosures.QueryAsync(ByCase, caseId.ToString());

    /// <summary>
    /// The content is encrypted, so the search decrypts and compares in memory, ignoring case.
    /// Hits come kind by kind in the order of <see cref="SearchKinds.All"/>.
    /// </summary>
    public async Task<IReadOnlyList<SearchHit>> SearchAsync(string query, CancellationToken ct = default)
    {
        // A null or whitespace query returns an empty list before any table is read. Otherwise the
        // trimmed text is what is searched for.
        var q = query?.Trim() ?? string.Empty;
        if (q.Length == 0) return [];
        // A record matches when any non-null field contains the query, compared in the current
        // culture and ignoring case. For example, "bahn" matches "Hauptbahnhof".
        bool Match(params string?[] values) =>
            values.Any(v => v is not null && v.Contains(q, StringComparison.CurrentCultureIgnoreCase));

        var hits = new List<SearchHit>();
        // Cases are read once and serve both as case hits and as the alias lookup for all later
        // kinds.
        var cases = await _cases.AllAsync(ct).ConfigureAwait(false);
        var aliases = cases.ToDictionary(c => c.Id, c => c.Alias);
        // A missing case id, or an id with no loaded case, gives no alias.
        string? AliasOf(Guid? caseId) => caseId is { } id && aliases.TryGetValue(id, out var alias) ? alias : null;
        // Maps Guid.Empty to null for records whose CaseId is a plain Guid, so an empty id is
        // reported as no case.
        Guid? CaseOf(Guid caseId) => caseId == Guid.Empty ? null : caseId;

        // A case hit uses the case id both as the record id and as its case, with the file number
        // passed after the alias.
        foreach (var c in cases.Where(c => Match(c.Alias, c.FileNumber, c.KeyInformation)))
            hits.Add(new SearchHit(SearchKinds.Case, c.Id, c.Id, c.Alias, c.FileNumber));

        foreach (var p in (await _persons.AllAsync(ct).ConfigureAwait(false))
                     .Where(p => Match(p.DisplayName, p.GivenName, p.FamilyName, p.Organization)))
            hits.Add(new SearchHit(SearchKinds.Person, p.Id, CaseOf(p.CaseId), p.DisplayName, AliasOf(p.CaseId)));

        foreach (var t in (await _tasks.AllAsync(ct).ConfigureAwait(false)).Where(t => Match(t.Title, t.Description)))
            hits.Add(new SearchHit(SearchKinds.Task, t.Id, t.CaseId, t.Title, AliasOf(t.CaseId)));

        // Documentation hits match on title and author only. Section text is not searched.
        foreach (var d in (await _documentations.AllAsync(ct).ConfigureAwait(false)).Where(d => Match(d.Title, d.Author)))
            hits.Add(new SearchHit(SearchKinds.Documentation, d.Id, CaseOf(d.CaseId), d.Title, AliasOf(d.CaseId)));

        // An appointment has no title of its own: its place, its own kind name and its case stand for it.
        foreach (var a in (await _appointments.AllAsync(ct).ConfigureAwait(false))
                     .Where(a => Match(a.Location, a.CustomKind, AliasOf(a.CaseId))))
            hits.Add(new SearchHit(SearchKinds.Appointment, a.Id, CaseOf(a.CaseId),
                AliasOf(a.CaseId) ?? a.Location ?? a.CustomKind ?? string.Empty,
                a.PlannedStartLocal.ToString("g", System.Globalization.CultureInfo.CurrentCulture)));

        // Memos also match their transcript, sketches their recognized text and stored documents
        // their extracted text, so text taken from a recording or file can be found.
        foreach (var m in (await _audioMemos.AllAsync(ct).ConfigureAwait(false)).Where(m => Match(m.Title, m.Note, m.Transcript)))
            hits.Add(new SearchHit(SearchKinds.AudioMemo, m.Id, m.CaseId, m.Title ?? string.Empty, AliasOf(m.CaseId)));

        foreach (var s in (await _sketches.AllAsync(ct).ConfigureAwait(false)).Where(s => Match(s.Title, s.Note, s.RecognizedText)))
            hits.Add(new SearchHit(SearchKinds.Sketch, s.Id, s.CaseId, s.Title ?? string.Empty, AliasOf(s.CaseId)));

        foreach (var d in (await _storedDocuments.AllAsync(ct).ConfigureAwait(false))
                     .Where(d => Match(d.Title, d.DisplayName, d.ExtractedText)))
            hits.Add(new SearchHit(SearchKinds.Document, d.Id, d.CaseId, d.EffectiveName, AliasOf(d.CaseId)));

        // Media are loaded and matched once, then emitted as all video hits followed by all photo
        // hits. Media of other kinds produce no hit.
        var media = (await _media.AllAsync(ct).ConfigureAwait(false)).Where(m => Match(m.Title)).ToList();
        foreach (var m in media.Where(m => m.Kind == MediaKind.Video))
            hits.Add(new SearchHit(SearchKinds.Video, m.Id, m.CaseId, m.Title ?? string.Empty, AliasOf(m.CaseId)));
        foreach (var m in media.Where(m => m.Kind == MediaKind.Photo))
            hits.Add(new SearchHit(SearchKinds.Photo, m.Id, m.CaseId, m.Title ?? string.Empty, AliasOf(m.CaseId)));

        // Hits are neither ranked nor deduplicated; a record appears once, under its own kind.
        return hits;
    }

    /// <summary>
    /// Removes the appointment with its participants, timeline markers and its documentation
    /// (with sections). Work time, trips and signatures keep their record of what happened.
    /// </summary>
    public async Task DeleteAppointmentCascadeAsync(Guid appointmentId, CancellationToken ct = default)
    {
        // The guard check comes before the lease and the transaction, so a store written by a
        // newer version is refused before anything is locked or changed.
        _guard.ThrowIfBlocked();
        // The lease is released only when the method ends, so it covers the whole transaction.
        using var lease = await _encryption.BeginWriteAsync(ct).ConfigureAwait(false);
        // All deletes share one transaction, so a failure midway leaves the appointment and its
        // children as they were.
        await Connection.RunInTransactionAsync(db =>
        {
            var id = appointmentId.ToString();
            // Documentation ids are collected first because sections hang below them. Children are
            // deleted before their parents.
            var documentations = Ids(db, nameof(DocumentationRow), "ParentId", id);
            DeleteWhereIn(db, nameof(DocumentationSectionRow), "ParentId", documentations);
            DeleteWhereIn(db, nameof(DocumentationRow), "Id", documentations);
            DeleteWhereIn(db, nameof(AppointmentParticipantRow), "ParentId", [id]);
            DeleteWhereIn(db, nameof(TimelineMarkerRow), "ParentId", [id]);
            DeleteWhereIn(db, nameof(AppointmentRow), "Id", [id]);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes the case, every record that names it, and the records hanging below those
    /// (contacts of its persons, steps of its goals, sections of its documentations, …).
    /// </summary>
    public async Task DeleteCaseCascadeAsync(Guid caseId, CancellationToken ct = default)
    {
        _guard.ThrowIfBlocked();
        using var lease = await _encryption.BeginWriteAsync(ct).ConfigureAwait(false);
        await Connection.RunInTransactionAsync(db =>
        {
            var id = caseId.ToString();
            var removed = new List<string>();
            // For each table, the ids of rows naming the case are collected before those rows are
            // deleted, so their children can still be found afterwards.
            foreach (var table in TableNames)
            {
                removed.AddRange(Ids(db, table, "CaseId", id));
                DeleteWhereIn(db, table, "CaseId", [id]);
            }
            // The case row itself is removed last in this first pass.
            DeleteWhereIn(db, nameof(CaseRow), "Id", [id]);

            // Children below the removed records, one level at a time, until nothing hangs below.
            while (removed.Count > 0)
            {
                // This is breadth-first. Each round deletes the rows whose ParentId is among the
                // previous round's ids and collects their ids for the next round. For case → goal
                // → step, the CaseId pass removes the goal, the first round removes its steps, and
                // the second round finds nothing and the loop stops.
                var next = new List<string>();
                foreach (var table in TableNames)
                {
                    next.AddRange(IdsWhereIn(db, table, "ParentId", removed));
                    DeleteWhereIn(db, table, "ParentId", removed);
                }
                // Found rows are deleted at once, so no id turns up again in a later round, and
                // the loop ends when a round finds no children.
                removed = next;
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes the person with their phone numbers and e-mail addresses, their imported
    /// calendars and the commitments read from those calendars.
    /// </summary>
    public async Task DeletePersonCascadeAsync(Guid personId, CancellationToken ct = default)
    {
        _guard.ThrowIfBlocked();
        using var lease = await _encryption.BeginWriteAsync(ct).ConfigureAwait(false);
        await Connection.RunInTransactionAsync(db =>
        {
            var id = personId.ToString();
            // Phone numbers and e-mail addresses hang directly below the person through ParentId.
            DeleteWhereIn(db, nameof(PhoneContactRow), "ParentId", [id]);
            DeleteWhereIn(db, nameof(EmailContactRow), "ParentId", [id]);
            // Calendars are keyed by the person's id.
            var calendars = Ids(db, nameof(PersonCalendarRow), "IndexKey", id);
            // Commitments go before their calendars, children before parents as in the other
            // cascades. If the person has no calendars, both deletes do nothing.
            DeleteWhereIn(db, nameof(ExternalCommitmentRow), "ParentId", calendars);
            DeleteWhereIn(db, nameof(PersonCalendarRow), "Id", calendars);
            DeleteWhereIn(db, nameof(PersonRow), "Id", [id]);
        }).ConfigureAwait(false);
    }

    /// <summary>Column and table names are this store's own; only the values are parameters.</summary>
    private static List<string> Ids(SQLiteConnection db, string table, string column, string value)
        => db.QueryScalars<string>($"SELECT Id FROM \"{table}\" WHERE \"{column}\" = ?", value);

    /// <summary>
    /// Looks up ids in batches of 500 values per IN list, which keeps each statement under SQLite's
    /// limit on bound parameters. 1200 values run as batches of 500, 500 and 200. An empty list
    /// runs no query and returns nothing.
    /// </summary>
    private static List<string> IdsWhereIn(SQLiteConnection db, string table, string column, IReadOnlyList<string> values)
    {
        var ids = new List<string>();
        foreach (var chunk in values.Chunk(500))
            ids.AddRange(db.QueryScalars<string>(
                $"SELECT Id FROM \"{table}\" WHERE \"{column}\" IN ({Placeholders(chunk.Length)})", chunk.Cast<object>().ToArray()));
        return ids;
    }

    /// <summary>
    /// Uses the same batching as IdsWhereIn. Every batch runs on the caller's connection, so inside
    /// a cascade all batches commit or roll back together.
    /// </summary>
    private static void DeleteWhereIn(SQLiteConnection db, string table, string column, IReadOnlyList<string> values)
    {
        foreach (var chunk in values.Chunk(500))
            db.Execute($"DELETE FROM \"{table}\" WHERE \"{column}\" IN ({Placeholders(chunk.Length)})", chunk.Cast<object>().ToArray());
    }

    /// <summary>
    /// Placeholders(3) gives "?, ?, ?", one placeholder per value in the batch.
    /// </summary>
    private static string Placeholders(int count) => string.Join(", ", Enumerable.Repeat("?", count));
}
