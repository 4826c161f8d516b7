/*
 * Turns stored case data into layout-free document models for the export renderers. Most public
 * builders start with NewModelAsync, which reads the workspace settings and fills title, date,
 * letterhead and case metadata. They then add sections from the shared table helpers, labelled
 * through CoreStrings, with dates and numbers formatted in the fixed German culture. The activity
 * report takes its own path: it builds a live report from time entries and switches to a frozen
 * closure snapshot when one serves the period. BuildFullCaseFileAsync composes the overview,
 * timeline, documentation and hours builders into one package; the only state kept between calls
 * is the injected store and clock.
 */
using System.Globalization;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Billing;
using GalneRen.Core.Services.Export;
using GalneRen.Core.Services.Reporting;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Baut die sprachneutralen Dokumentmodelle der Ausgaben aus dem lokalen Speicher: Dokumentation,
/// Zeitraumbericht, Fallübersicht, Verlauf, Stunden-, Leistungs- und Fahrtennachweis, die ganze
/// Akte und den Leistungsnachweis (Tätigkeitsbericht). Beschriftungen kommen aus den
/// Kernressourcen, Zahlen und Daten in deutscher Schreibweise wie im Leistungsnachweis.
/// </summary>
public sealed class DocumentExportBuilder : IExportDocumentBuilder
{
    /// <summary>
    /// Passed explicitly to every ToString here, so dates and amounts come out the same whatever
    /// the thread culture is.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    private readonly IDataStore _store;
    private readonly IClock _clock;

    public DocumentExportBuilder(IDataStore store, IClock clock)
    {
        _store = store;
        _clock = clock;
    }

    // ------------------------------------------------------------------
    // Leistungsnachweis
    // ------------------------------------------------------------------

    /// <summary>
    /// The report over the requested scope and period: from the snapshot of a closure that
    /// serves the period where one exists, else from the live time entries.
    /// </summary>
    public async Task<ActivityReport> BuildActivityReportAsync(ActivityReportRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
        // A total period loads every stored entry with no case filter; otherwise the range query
        // is narrowed to one case only when the scope is Case.
        var live = request.Period.IsTotal
            ? await _store.WorkTimeEntries.AllAsync(ct).ConfigureAwait(false)
            : await _store.GetWorkTimeInRangeAsync(request.Period.Start, request.Period.End,
                request.Scope == ActivityReportScope.Case ? request.CaseId : null, ct).ConfigureAwait(false);
        var closures = await _store.GetActiveClosuresAsync(ct).ConfigureAwait(false);
        // ToDictionary throws on a duplicate Id, so type and case ids must be unique in the store.
        var types = (await _store.GetActivityTypesAsync(ct).ConfigureAwait(false)).ToDictionary(t => t.Id);
        var cases = (await _store.Cases.AllAsync(ct).ConfigureAwait(false)).ToDictionary(c => c.Id);
        // The workspace user id stands in for entries that carry no owner and decides which rows
        // get the professional's name.
        var me = settings.ServerUserId;

        var rows = live.Select(e =>
        {
            // When no type matches, TryGetValue leaves type null, so the row gets a null display
            // name and code.
            types.TryGetValue(e.ActivityTypeId ?? Guid.Empty, out var type);
            var label = e.CaseId is { } c && cases.TryGetValue(c, out var owner) ? owner.Alias : null;
            // An entry without an owner counts as the workspace user's, so only then, or when the
            // owner is that user, is the professional name attached, and lock checks run against
            // that worker.
            var worker = e.OwnerUserId ?? me;
            return ActivityReportBuilder.FromEntry(e, type?.DisplayName, type?.TechnicalCode, label,
                worker, worker == me ? settings.ProfessionalName : null,
                PeriodClosureRules.IsLocked(e, worker, closures));
        }).ToList();

        // A requested case that is not found gives a context with no case data and a Total quota
        // period.
        var context = Context(request.CaseId is { } id && cases.TryGetValue(id, out var @case) ? @case : null, settings);
        // The live report is always built first because its Hash is handed to BuildFromSnapshot;
        // the snapshot replaces it only when a closure serves the request and the snapshot
        // actually yields a report.
        var report = ActivityReportBuilder.Build(request, rows, context, closures);
        if (ActivityReportBuilder.FindSnapshotClosure(request, closures) is { } closure
            && ActivityReportBuilder.BuildFromSnapshot(request, closure, closures, report.Hash) is { } frozen)
            return frozen;
        return report;
    }

    public async Task<DocumentModel> BuildActivityRecordAsync(ActivityReportRequest request, bool treatAsFinal = false, CancellationToken ct = default)
    {
        var report = await BuildActivityReportAsync(request, ct).ConfigureAwait(false);
        // Settings are read again here for the letterhead and author, separately from the read
        // inside BuildActivityReportAsync.
        var settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
        var model = ActivityReportDocument.Build(report, _clock.Today, Branding(settings), settings.ProfessionalName, treatAsFinal);
        // This builder skips NewModelAsync, so the case alias is copied from the report context by
        // hand.
        model.Metadata.CaseAlias = report.Context.CaseAlias;
        return model;
    }

    /// <summary>
    /// With no case, every case field is null and the quota period falls back to Total.
    /// </summary>
    private static ActivityReportContext Context(Case? @case, WorkspaceSettings settings) => new(
        @case?.Alias, @case?.FileNumber, settings.ProfessionalName, @case?.CaseworkerName, settings.ProviderName,
        @case?.ApprovedMinutes, @case?.QuotaPeriod ?? QuotaPeriod.Total, @case?.StartDate, @case?.EndDate);

    // ------------------------------------------------------------------
    // Dokumentation und Zeitraumbericht
    // ------------------------------------------------------------------

    public async Task<DocumentModel> BuildDocumentationAsync(Guid documentationId, CancellationToken ct = default)
    {
        // An unknown id throws KeyNotFoundException; the case lookup below may still return null,
        // which leaves the case metadata empty.
        var documentation = await _store.Documentations.GetAsync(documentationId, ct).ConfigureAwait(false)
            ?? throw new KeyNotFoundException($"Documentation {documentationId} does not exist.");
        var @case = await _store.Cases.GetAsync(documentation.CaseId, ct).ConfigureAwait(false);
        var model = await NewModelAsync(DocumentTypeCatalog.ForDocumentation(documentation.Type).Id,
            documentation.Title, documentation.Date, @case, ct).ConfigureAwait(false);
        model.PeriodFrom = documentation.PeriodStart;
        model.PeriodTo = documentation.PeriodEnd;
        // Only Draft maps to a draft document; any other documentation status is rendered as
        // final.
        model.Status = documentation.Status == DocumentationStatus.Draft ? DocumentStatusLevel.Draft : DocumentStatusLevel.Final;
        // A blank author keeps the professional name that NewModelAsync filled in.
        if (!string.IsNullOrWhiteSpace(documentation.Author)) model.Metadata.Author = documentation.Author;

        // Sections keep the store's order; each one is added to the model before AppendText fills
        // it from the section body.
        foreach (var section in await _store.GetSectionsForDocumentationAsync(documentationId, ct).ConfigureAwait(false))
        {
            var target = new DocumentSection(section.Heading);
            model.Sections.Add(target);
            RichNoteDocumentBuilder.AppendText(model, target, section.Body);
        }
        // The printed label comes from the signer's role, which is also stored on the field.
        foreach (var signature in documentation.Signatures)
            model.Signatures.Add(new SignatureField(DocumentSignatureBlock.Label(signature.Role), signature.SignerName,
                SignedAt: signature.SignedAt, Role: signature.Role));
        return model;
    }

    public async Task<PeriodReportPreview> AnalyzePeriodAsync(Guid caseId, DateOnly from, DateOnly to, CancellationToken ct = default)
    {
        // Uses the same PeriodDataAsync filters as BuildPeriodReportAsync, so the preview counts
        // match what the report would list. Network contacts are a subset of Contacts, so they are
        // counted in both.
        var period = await PeriodDataAsync(caseId, from, to, ct).ConfigureAwait(false);
        return new PeriodReportPreview(caseId, from, to,
            period.Contacts.Count,
            period.Goals.Count,
            period.Agreements.Count,
            period.Agreements.Count(a => a.Status is AgreementStatus.Open or AgreementStatus.InProgress),
            period.Incidents.Count,
            period.Network.Count,
            period.HelpPlan.Count);
    }

    /// <summary>
    /// The case may be missing, in which case CasePairs yields only the period line.
    /// </summary>
    public async Task<DocumentModel> BuildPeriodReportAsync(Guid caseId, DateOnly from, DateOnly to,
        PeriodSelection selection, string documentTypeId, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(selection);
        var @case = await _store.Cases.GetAsync(caseId, ct).ConfigureAwait(false);
        var model = await NewModelAsync(documentTypeId, DocumentTypeCatalog.DisplayName(documentTypeId), _clock.Today, @case, ct)
            .ConfigureAwait(false);
        model.PeriodFrom = from;
        model.PeriodTo = to;
        var period = await PeriodDataAsync(caseId, from, to, ct).ConfigureAwait(false);

        var details = new DocumentSection(CoreStrings.Get("Rep_Details"));
        details.Blocks.Add(new KeyValueBlock(CasePairs(@case, $"{Date(from)} – {Date(to)}").ToList()));
        model.Sections.Add(details);
        // Contacts, goals and agreements are added whenever selected, even with no rows, while
        // incidents, network contacts and help-plan meetings appear only when the period has some.
        if (selection.IncludeContacts) model.Sections.Add(AppointmentSection(CoreStrings.Get("Rep_Activities"), period.Contacts));
        if (selection.IncludeGoals) model.Sections.Add(GoalSection(period.Goals));
        if (selection.IncludeAgreements) model.Sections.Add(AgreementSection(period.Agreements));
        if (selection.IncludeIncidents && period.Incidents.Count > 0)
            model.Sections.Add(DocumentationSection(DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.ChildProtectionAssessment), period.Incidents));
        if (selection.IncludeNetwork && period.Network.Count > 0)
            model.Sections.Add(AppointmentSection(CoreStrings.Get("Kind_NetworkContact"), period.Network));
        if (selection.IncludeHelpPlan && period.HelpPlan.Count > 0)
        {
            var reviews = new DocumentSection(CoreStrings.Get("Roadmap_HelpPlanMeeting"));
            reviews.Blocks.Add(new TableBlock([CoreStrings.Get("Rep_Date"), CoreStrings.Get("Doc_Title"), CoreStrings.Get("Rep_Summary")],
                period.HelpPlan.Select(r => (IReadOnlyList<string>)[Date(r.Date), r.Title, r.Summary ?? string.Empty]).ToList()));
            model.Sections.Add(reviews);
        }
        return model;
    }

    /// <summary>
    /// Network is filtered out of Contacts, not loaded separately.
    /// </summary>
    private sealed record PeriodData(
        IReadOnlyList<Appointment> Contacts,
        IReadOnlyList<Goal> Goals,
        IReadOnlyList<Agreement> Agreements,
        IReadOnlyList<Documentation> Incidents,
        IReadOnlyList<Appointment> Network,
        IReadOnlyList<HelpPlanReview> HelpPlan);

    /// <summary>
    /// What happened with the case in the period: contacts that took place, goals that were
    /// pursued, agreements due in it (or without a date), child-protection documentations,
    /// network contacts and help-plan meetings held.
    /// </summary>
    private async Task<PeriodData> PeriodDataAsync(Guid caseId, DateOnly from, DateOnly to, CancellationToken ct)
    {
        // Both bounds are inclusive, so an item dated exactly on from or on to is kept.
        bool In(DateOnly d) => d >= from && d <= to;
        // Only appointments that ended or were completed count; planned and cancelled ones are
        // left out.
        var appointments = (await _store.GetAppointmentsForCaseAsync(caseId, ct).ConfigureAwait(false))
            .Where(a => In(a.Date) && a.State is AppointmentState.Ended or AppointmentState.Completed).ToList();
        // A goal overlaps the period when it started on or before to and was not achieved before
        // from; an unachieved goal is open-ended through DateOnly.MaxValue. For example, a goal
        // achieved two weeks before from is dropped. Planned and Ended goals are excluded whatever
        // their dates.
        var goals = (await _store.GetGoalsForCaseAsync(caseId, ct).ConfigureAwait(false))
            .Where(g => g.StartDate <= to && (g.AchievedDate ?? DateOnly.MaxValue) >= from
                        && g.Status is not (GoalStatus.Planned or GoalStatus.Ended)).ToList();
        // An agreement with no due date is always included.
        var agreements = (await _store.GetAgreementsForCaseAsync(caseId, ct).ConfigureAwait(false))
            .Where(a => a.DueDate is not { } due || In(due)).ToList();
        var incidents = (await _store.GetDocumentationsForCaseAsync(caseId, ct).ConfigureAwait(false))
            .Where(d => In(d.Date) && d.Type == DocumentationType.ChildProtection).ToList();
        var reviews = (await _store.GetReviewsForCaseAsync(caseId, ct).ConfigureAwait(false))
            .Where(r => In(r.Date) && r.Status == HelpPlanReviewStatus.Held).ToList();
        // Network contacts come from the already filtered appointments, so they obey the same date
        // and state rules.
        return new PeriodData(appointments, goals, agreements, incidents,
            appointments.Where(a => a.Kind == AppointmentKind.NetworkContact).ToList(), reviews);
    }

    // ------------------------------------------------------------------
    // Fallübersicht und Verlauf
    // ------------------------------------------------------------------

    public async Task<DocumentModel> BuildCaseOverviewAsync(Guid caseId, CancellationToken ct = default)
    {
        // Unlike the period report, the overview requires the case and throws when it is missing.
        var @case = await RequireCaseAsync(caseId, ct).ConfigureAwait(false);
        var model = await NewModelAsync(DocumentTypeCatalog.CaseOverview,
            DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.CaseOverview), _clock.Today, @case, ct).ConfigureAwait(false);

        var details = new DocumentSection(CoreStrings.Get("Rep_Details"));
        // An open-ended case prints the start date, a dash and nothing after it.
        var pairs = CasePairs(@case, $"{Date(@case.StartDate)} – {(@case.EndDate is { } end ? Date(end) : string.Empty)}").ToList();
        if (!string.IsNullOrWhiteSpace(@case.ResponsibleAuthority)) pairs.Add(new(CoreStrings.Get("CS_YouthOffice"), @case.ResponsibleAuthority));
        details.Blocks.Add(new KeyValueBlock(pairs));
        if (!string.IsNullOrWhiteSpace(@case.KeyInformation)) details.Blocks.Add(new ParagraphBlock(@case.KeyInformation));
        model.Sections.Add(details);

        var persons = await _store.GetPersonsForCaseAsync(caseId, ct).ConfigureAwait(false);
        var people = new DocumentSection(CoreStrings.Get("CS_Parents"));
        // Role labels are looked up by the key "Role_" plus the role name; an unknown birth date
        // prints blank.
        people.Blocks.Add(new TableBlock([CoreStrings.Get("CS_Name"), CoreStrings.Get("CS_ParticipantKind"), CoreStrings.Get("CS_BirthDate")],
            persons.Select(p => (IReadOnlyList<string>)[p.DisplayName, CoreStrings.Get("Role_" + p.Role),
                p.BirthDate is { } b ? Date(b) : string.Empty]).ToList()));
        model.Sections.Add(people);

        // Goals are listed unfiltered, and agreements come from the store's open-agreements query
        // rather than a local filter.
        model.Sections.Add(GoalSection(await _store.GetGoalsForCaseAsync(caseId, ct).ConfigureAwait(false)));
        model.Sections.Add(AgreementSection(await _store.GetOpenAgreementsForCaseAsync(caseId, ct).ConfigureAwait(false)));
        // Upcoming means still planned and dated today or later by the injected clock; the section
        // is omitted when there are none.
        var upcoming = (await _store.GetAppointmentsForCaseAsync(caseId, ct).ConfigureAwait(false))
            .Where(a => a.Date >= _clock.Today && a.State == AppointmentState.Planned).ToList();
        if (upcoming.Count > 0) model.Sections.Add(AppointmentSection(CoreStrings.Get("Draft_Appointment"), upcoming));
        return model;
    }

    /// <summary>Every dated event of the case in order: contacts, documentations, help-plan meetings and task deadlines.</summary>
    public async Task<DocumentModel> BuildCaseTimelineAsync(Guid caseId, CancellationToken ct = default)
    {
        var @case = await RequireCaseAsync(caseId, ct).ConfigureAwait(false);
        var model = await NewModelAsync(DocumentTypeCatalog.CaseTimeline,
            DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.CaseTimeline), _clock.Today, @case, ct).ConfigureAwait(false);
        // Time serves only as a tiebreaker within a day, and Text is the last column.
        var events = new List<(DateOnly Date, TimeOnly Time, string Kind, string Text)>();
        foreach (var a in await _store.GetAppointmentsForCaseAsync(caseId, ct).ConfigureAwait(false))
            if (a.State != AppointmentState.Cancelled)
                events.Add((a.Date, a.PlannedStart, CoreStrings.Get("Kind_" + a.Kind), a.CustomKind ?? a.Location ?? string.Empty));
        foreach (var d in await _store.GetDocumentationsForCaseAsync(caseId, ct).ConfigureAwait(false))
            events.Add((d.Date, TimeOnly.MaxValue, DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.ForDocumentation(d.Type).Id), d.Title));
        foreach (var r in await _store.GetReviewsForCaseAsync(caseId, ct).ConfigureAwait(false))
            events.Add((r.Date, TimeOnly.MinValue, CoreStrings.Get("Roadmap_HelpPlanMeeting"), r.Title));
        var section = new DocumentSection(DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.CaseTimeline));
        section.Blocks.Add(new TableBlock([CoreStrings.Get("Rep_Date"), CoreStrings.Get("Rep_Activity"), CoreStrings.Get("Doc_Title")],
            events.OrderBy(e => e.Date).ThenBy(e => e.Time)
                .Select(e => (IReadOnlyList<string>)[Date(e.Date), e.Kind, e.Text]).ToList()));
        model.Sections.Add(section);
        return model;
    }

    // ------------------------------------------------------------------
    // Nachweise
    // ------------------------------------------------------------------

    public async Task<DocumentModel> BuildServiceHoursAsync(DateOnly from, DateOnly to, Guid? caseId, CancellationToken ct = default)
    {
        // A null caseId means entries of all cases; an id whose case is not found also leaves the
        // case metadata empty.
        var @case = caseId is { } id ? await _store.Cases.GetAsync(id, ct).ConfigureAwait(false) : null;
        var model = await NewModelAsync(DocumentTypeCatalog.ServiceHours,
            DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.ServiceHours), _clock.Today, @case, ct).ConfigureAwait(false);
        model.PeriodFrom = from;
        model.PeriodTo = to;
        var entries = await _store.GetWorkTimeInRangeAsync(from, to, caseId, ct).ConfigureAwait(false);
        var types = (await _store.GetActivityTypesAsync(ct).ConfigureAwait(false)).ToDictionary(t => t.Id, t => t.DisplayName);
        // Entries without a case, or with a case id not in this map, are labelled cross-case.
        var aliases = (await _store.Cases.AllAsync(ct).ConfigureAwait(false)).ToDictionary(c => c.Id, c => c.Alias);

        var section = new DocumentSection(CoreStrings.Get("Rep_Entries"));
        section.Blocks.Add(new TableBlock(
            [CoreStrings.Get("Rep_Date"), CoreStrings.Get("Rep_Case"), CoreStrings.Get("Rep_Activity"), CoreStrings.Get("Rep_Hours")],
            entries.OrderBy(e => e.Date).ThenBy(e => e.StartTime).Select(e => (IReadOnlyList<string>)
            [
                Date(e.Date),
                e.CaseId is { } c && aliases.TryGetValue(c, out var alias) ? alias : CoreStrings.Get("Rep_CrossCase"),
                ActivityName(e, types),
                ActivityReportDocument.Hours(e.Minutes),
            ]).ToList()));
        // The total is formatted once from the summed minutes, not added up from the row texts.
        section.Blocks.Add(new KeyValueBlock([new(CoreStrings.Get("Rep_TotalHours"), ActivityReportDocument.Hours(entries.Sum(e => e.Minutes)))]));
        model.Sections.Add(section);
        return model;
    }

    /// <summary>
    /// The entries of one case in the period, optionally of one measure; with amounts, each entry is
    /// priced by its rate item (rounding, minimum and maximum as the item says).
    /// </summary>
    public async Task<DocumentModel> BuildServiceRecordAsync(Guid caseId, DateOnly periodStart, DateOnly periodEnd,
        Guid? measureId, bool includeAmounts, CancellationToken ct = default)
    {
        var @case = await RequireCaseAsync(caseId, ct).ConfigureAwait(false);
        var model = await NewModelAsync(DocumentTypeCatalog.ServiceRecord,
            DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.ServiceRecord), _clock.Today, @case, ct).ConfigureAwait(false);
        model.PeriodFrom = periodStart;
        model.PeriodTo = periodEnd;
        // The measure filter runs in memory after the range query; with a null measureId, every
        // entry of the case in the period is kept.
        var entries = (await _store.GetWorkTimeInRangeAsync(periodStart, periodEnd, caseId, ct).ConfigureAwait(false))
            .Where(e => measureId is null || e.MeasureId == measureId).OrderBy(e => e.Date).ThenBy(e => e.StartTime).ToList();
        var types = (await _store.GetActivityTypesAsync(ct).ConfigureAwait(false)).ToDictionary(t => t.Id, t => t.DisplayName);
        // Rate items of all the case's rate agreements are merged by id; a repeated id keeps the
        // last one read.
        var items = new Dictionary<Guid, ServiceRateItem>();
        foreach (var agreement in await _store.GetRateAgreementsForCaseAsync(caseId, ct).ConfigureAwait(false))
            foreach (var item in await _store.GetRateItemsForAgreementAsync(agreement.Id, ct).ConfigureAwait(false))
                items[item.Id] = item;

        var details = new DocumentSection(CoreStrings.Get("Rep_Details"));
        var pairs = CasePairs(@case, $"{Date(periodStart)} – {Date(periodEnd)}").ToList();
        // The measure line is added only when the measure id resolves to a stored measure.
        if (measureId is { } m && (await _store.Measures.GetAsync(m, ct).ConfigureAwait(false)) is { } measure)
            pairs.Add(new(CoreStrings.Get("Rep_Activities"), measure.Name));
        details.Blocks.Add(new KeyValueBlock(pairs));
        model.Sections.Add(details);

        var columns = new List<string> { CoreStrings.Get("Rep_Date"), CoreStrings.Get("Rep_Activity"), CoreStrings.Get("Rep_Time"), CoreStrings.Get("Rep_Hours") };
        decimal total = 0;
        var rows = new List<IReadOnlyList<string>>();
        foreach (var e in entries)
        {
            // The time column is empty when the entry has no start time.
            var row = new List<string>
            {
                Date(e.Date), ActivityName(e, types),
                e.StartTime is { } s ? $"{s:HH\\:mm}–{e.EndTime:HH\\:mm}" : string.Empty,
                ActivityReportDocument.Hours(e.Minutes),
            };
            if (includeAmounts)
            {
                // Only entries with a known and billable rate item are priced; the units come from
                // the item's rounding, increment, minimum and maximum, then are multiplied by the
                // unit price. Any other entry gets null.
                var amount = e.RateItemId is { } r && items.TryGetValue(r, out var item) && item.IsBillable
                    ? BillingCalculator.ComputeAmount(BillingCalculator.ComputeUnits(item.BillingUnit, e.Minutes, 0m,
                        item.RoundingRule, item.IncrementMinutes, item.MinimumUnits, item.MaximumUnits), item.UnitPrice)
                    : null;
                // An unpriced entry adds nothing to the total and shows a dash instead of an
                // amount.
                total += amount ?? 0m;
                // N2 in de-DE uses dot grouping and a comma decimal, so 1234.5 prints as
                // "1.234,50".
                row.Add(amount is { } a ? a.ToString("N2", De) : "–");
            }
            rows.Add(row);
        }
        // The header is added after the loop, matching the extra cell each row got when amounts
        // are included.
        if (includeAmounts) columns.Add(CoreStrings.Get("Sig_Total"));

        var section = new DocumentSection(CoreStrings.Get("Rep_Entries"));
        section.Blocks.Add(new TableBlock(columns, rows));
        var sums = new List<KeyValuePair<string, string>> { new(CoreStrings.Get("Rep_TotalHours"), ActivityReportDocument.Hours(entries.Sum(e => e.Minutes))) };
        if (includeAmounts) sums.Add(new(CoreStrings.Get("Rep_Total"), total.ToString("N2", De)));
        section.Blocks.Add(new KeyValueBlock(sums));
        model.Sections.Add(section);
        return model;
    }

    public async Task<DocumentModel> BuildMileageAsync(DateOnly from, DateOnly to, Guid? caseId, CancellationToken ct = default)
    {
        var @case = caseId is { } id ? await _store.Cases.GetAsync(id, ct).ConfigureAwait(false) : null;
        var model = await NewModelAsync(DocumentTypeCatalog.MileageReport,
            DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.MileageReport), _clock.Today, @case, ct).ConfigureAwait(false);
        model.PeriodFrom = from;
        model.PeriodTo = to;
        // Trips are sorted by date only, so trips on the same day keep the store's order.
        var trips = (await _store.GetTripsInRangeAsync(from, to, caseId, ct).ConfigureAwait(false)).OrderBy(t => t.Date).ToList();
        var section = new DocumentSection(DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.MileageReport));
        section.Blocks.Add(new TableBlock(
            [CoreStrings.Get("Rep_Date"), CoreStrings.Get("Draft_Location"), CoreStrings.Get("Rep_Activity"), "km"],
            trips.Select(t => (IReadOnlyList<string>)
            [
                Date(t.Date),
                string.Join(" – ", new[] { t.StartLocation, t.Destination }.Where(s => !string.IsNullOrWhiteSpace(s))),
                t.Purpose ?? string.Empty,
                BillingTravel.KilometersOf(t).ToString("N1", De),
            ]).ToList()));
        // The total sums the unrounded kilometres and formats them once, then adds the unit.
        section.Blocks.Add(new KeyValueBlock([new(CoreStrings.Get("Rep_Total"),
            trips.Sum(BillingTravel.KilometersOf).ToString("N1", De) + " km")]));
        model.Sections.Add(section);
        return model;
    }

    /// <summary>The whole case file: overview and timeline at the top, every documentation in its folder, and the hours.</summary>
    public async Task<IReadOnlyList<PackagedFileModel>> BuildFullCaseFileAsync(Guid caseId, CancellationToken ct = default)
    {
        // The case is required first, so a missing case throws before any part is built.
        var @case = await RequireCaseAsync(caseId, ct).ConfigureAwait(false);
        var files = new List<PackagedFileModel>
        {
            new(string.Empty, await BuildCaseOverviewAsync(caseId, ct).ConfigureAwait(false)),
            new(string.Empty, await BuildCaseTimelineAsync(caseId, ct).ConfigureAwait(false)),
        };
        // Overview, timeline and hours use an empty folder name; each documentation goes into the
        // folder named after the legacy documentation type.
        var documentationFolder = DocumentTypeCatalog.DisplayName(DocumentTypeCatalog.LegacyDocumentation);
        // Documentations are ordered by date, and each is rebuilt through BuildDocumentationAsync
        // with its own store reads.
        foreach (var documentation in (await _store.GetDocumentationsForCaseAsync(caseId, ct).ConfigureAwait(false)).OrderBy(d => d.Date))
            files.Add(new(documentationFolder, await BuildDocumentationAsync(documentation.Id, ct).ConfigureAwait(false)));
        // An open case's hours run up to today by the injected clock.
        var end = @case.EndDate ?? _clock.Today;
        files.Add(new(string.Empty, await BuildServiceHoursAsync(@case.StartDate, end, caseId, ct).ConfigureAwait(false)));
        return files;
    }

    // ------------------------------------------------------------------

    private async Task<Case> RequireCaseAsync(Guid caseId, CancellationToken ct)
        => await _store.Cases.GetAsync(caseId, ct).ConfigureAwait(false)
           ?? throw new KeyNotFoundException($"Case {caseId} does not exist.");

    /// <summary>
    /// Settings are read on every call; a null case leaves the file number and alias metadata null.
    /// </summary>
    private async Task<DocumentModel> NewModelAsync(string documentTypeId, string title, DateOnly date, Case? @case, CancellationToken ct)
    {
        var settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
        var model = new DocumentModel
        {
            DocumentTypeId = documentTypeId,
            Title = title,
            Date = date,
            Branding = Branding(settings),
        };
        model.Metadata.DocumentTypeId = documentTypeId;
        model.Metadata.DocumentDate = date;
        model.Metadata.CaseReference = @case?.FileNumber;
        model.Metadata.CaseAlias = @case?.Alias;
        // The author defaults to the professional name, and callers may overwrite it afterwards.
        model.Metadata.Author = settings.ProfessionalName;
        model.Metadata.OrganizationId = settings.ProviderName;
        return model;
    }

    /// <summary>The provider's letterhead, when a name or an address is set.</summary>
    private static DocumentBranding? Branding(WorkspaceSettings settings)
        => string.IsNullOrWhiteSpace(settings.ProviderName) && string.IsNullOrWhiteSpace(settings.ProviderAddress)
            ? null
            : new DocumentBranding
            {
                OrganizationName = settings.ProviderName,
                Address = settings.ProviderAddress,
                Contact = settings.ProviderContact,
            };

    /// <summary>
    /// The case lines come first, with file number and caseworker only when they are set, and the
    /// period line always comes last; with no case only the period remains.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, string>> CasePairs(Case? @case, string period)
    {
        if (@case is not null)
        {
            yield return new(CoreStrings.Get("Rep_Case"), @case.Alias);
            if (!string.IsNullOrWhiteSpace(@case.FileNumber)) yield return new(CoreStrings.Get("Rep_FileNumber"), @case.FileNumber);
            if (!string.IsNullOrWhiteSpace(@case.CaseworkerName)) yield return new(CoreStrings.Get("Rep_Caseworker"), @case.CaseworkerName);
        }
        yield return new(CoreStrings.Get("Rep_Period"), period);
    }

    /// <summary>
    /// Rows are sorted by local planned start, whatever order the caller passes; a custom kind
    /// takes precedence over the localized kind label.
    /// </summary>
    private static DocumentSection AppointmentSection(string heading, IReadOnlyList<Appointment> appointments)
    {
        var section = new DocumentSection(heading);
        section.Blocks.Add(new TableBlock([CoreStrings.Get("Rep_Date"), CoreStrings.Get("Rep_Time"), CoreStrings.Get("Rep_Activity"), CoreStrings.Get("Draft_Location")],
            appointments.OrderBy(a => a.PlannedStartLocal).Select(a => (IReadOnlyList<string>)
            [
                Date(a.Date), $"{a.PlannedStart:HH\\:mm}–{a.PlannedEnd:HH\\:mm}",
                a.CustomKind ?? CoreStrings.Get("Kind_" + a.Kind), a.Location ?? string.Empty,
            ]).ToList()));
        return section;
    }

    /// <summary>
    /// Rows follow SortOrder; the period ends at the achieved date, else the target date, else it
    /// is left blank.
    /// </summary>
    private static DocumentSection GoalSection(IReadOnlyList<Goal> goals)
    {
        var section = new DocumentSection(CoreStrings.Get("DR_Sec_Goals"));
        section.Blocks.Add(new TableBlock([CoreStrings.Get("Doc_Title"), CoreStrings.Get("Doc_Status"), CoreStrings.Get("Rep_Period")],
            goals.OrderBy(g => g.SortOrder).Select(g => (IReadOnlyList<string>)
            [
                g.Title, CoreStrings.Get("GoalStatus_" + g.Status),
                $"{Date(g.StartDate)} – {((g.AchievedDate ?? g.TargetDate) is { } d ? Date(d) : string.Empty)}",
            ]).ToList()));
        return section;
    }

    /// <summary>
    /// Rows keep the caller's order; a responsible party is appended in parentheses, as in "Call
    /// the school (mother)".
    /// </summary>
    private static DocumentSection AgreementSection(IReadOnlyList<Agreement> agreements)
    {
        var section = new DocumentSection(CoreStrings.Get("Draft_Agreements"));
        section.Blocks.Add(new TableBlock([CoreStrings.Get("Doc_Title"), CoreStrings.Get("Doc_Status"), CoreStrings.Get("Rep_Date")],
            agreements.Select(a => (IReadOnlyList<string>)
            [
                a.ResponsibleParty is { Length: > 0 } who ? $"{a.Description} ({who})" : a.Description,
                CoreStrings.Get("AgreementStatus_" + a.Status),
                a.DueDate is { } due ? Date(due) : string.Empty,
            ]).ToList()));
        return section;
    }

    /// <summary>
    /// Rows are sorted by date regardless of input order.
    /// </summary>
    private static DocumentSection DocumentationSection(string heading, IReadOnlyList<Documentation> documentations)
    {
        var section = new DocumentSection(heading);
        section.Blocks.Add(new TableBlock([CoreStrings.Get("Rep_Date"), CoreStrings.Get("Doc_Title")],
            documentations.OrderBy(d => d.Date).Select(d => (IReadOnlyList<string>)[Date(d.Date), d.Title]).ToList()));
        return section;
    }

    /// <summary>
    /// A non-empty free-text description wins over the type name; an unknown or missing type gives
    /// an empty string.
    /// </summary>
    private static string ActivityName(WorkTimeEntry entry, IReadOnlyDictionary<Guid, string> types)
        => entry.ActivityDescription is { Length: > 0 } description ? description
            : entry.ActivityTypeId is { } t && types.TryGetValue(t, out var name) ? name
            : string.Empty;

    /// <summary>
    /// Two-digit day and month and a four-digit year, separated by dots.
    /// </summary>
    private static string Date(DateOnly date) => date.ToString("dd.MM.yyyy", De);
}
