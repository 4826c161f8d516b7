/*
 * Drives the time-tracking desk, which has three segments: a week and month overview, a list of
 * roughly the last ninety days of entries, and a report built from the case and period selection.
 * The overview shows minutes per activity and, where amounts may be viewed, money totals.
 * ActivateAsync loads every segment in order, and the entry editor calls it again once its dialog
 * closes so each view rereads the store. The report selectors feed BuildRequest, whose request
 * goes to the export service. The resulting report is held in _report and is the one source for
 * the KPI header, the rows, the signatures and every export. A generation counter drops report
 * builds that a newer selection has overtaken, and _loadingSelectors keeps selector refills from
 * starting builds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Reporting;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using GalneRen.Core.Services.Billing;
using GalneRen.Client.Core;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;
using GalneRen.Sync.Client;
using Localizer = GalneRen.Desktop.Localization.Localizer;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Arbeitszeit-Schreibtisch: Übersicht,
/// Erfassung und Berichte.
///
/// Übersicht = Kennzahlen der Woche und des Monats. Erfassung = Liste
/// mit Kontakt-/Signaturstatus. Berichte = KPI-Kopf auf demselben
/// Bericht, der exportiert wird — Anzeige und Export können nicht auseinanderlaufen.
/// </summary>
public sealed partial class TimeTrackingViewModel : ViewModelBase, IDesktopSection
{
    /// <summary>Zuletzt gewählter Teilbereich über die Sitzung hinweg.</summary>
    private static int _sessionSegment;

    /// <summary>
    /// Read for entries, cases, trips, settings and rate items, and also handed to the editor and
    /// e-invoice view models.
    /// </summary>
    private readonly IDataStore _store;
    /// <summary>
    /// Every date window here, and the default month and year, come from this clock rather than
    /// from the system time.
    /// </summary>
    private readonly IClock _clock;
    /// <summary>
    /// Builds reports and invoice drafts, renders exports and stores library copies, so the KPI
    /// header and the exported file share one service.
    /// </summary>
    private readonly ActivityReportExportService _exporter;

    public TimeTrackingViewModel(IDataStore store, IClock clock, ActivityReportExportService exporter)
    {
        _store = store;
        _clock = clock;
        _exporter = exporter;
        // The dialog callback opens the signature window over the main window. Changed must
        // re-raise both flags because HasReportSignatures and HasNoReportSignatures are computed
        // properties with no notification of their own.
        ReportSignatures = new DocumentSignatureCollector(clock) { ShowDialog = ShowSignatureDialogAsync };
        ReportSignatures.Changed += () =>
        {
            OnPropertyChanged(nameof(HasReportSignatures));
            OnPropertyChanged(nameof(HasNoReportSignatures));
        };
        // Order matters: BuildRequest reads index 1 as worker scope and any other value as case
        // scope, and HasCaseScope treats index 0 as case.
        ScopeOptions = [Localizer.T("Report_ScopeCase"), Localizer.T("Report_ScopeWorker")];
        // Order must match the switch in BuildRequest: 0 is month, 1 is year, and any other value
        // is total.
        PeriodKindOptions =
        [
            Localizer.T("Report_PeriodMonth"), Localizer.T("Report_PeriodYear"),
            Localizer.T("Report_PeriodTotal")
        ];
        // Months 1 to 12 map to indices 0 to 11, and BuildRequest adds one back and clamps the
        // result to 1..12.
        MonthOptions = Enumerable.Range(1, 12)
            .Select(m => CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(m))
            .ToArray();
        // The backing fields are written directly, so no change callbacks fire during
        // construction. Example: if today falls in month 3, the month selector starts at index 2.
        _monthIndex = clock.Today.Month - 1;
        // Restores the segment last used in this process, because _sessionSegment is static and
        // shared by every instance.
        _segmentIndex = _sessionSegment;
    }

    /// <summary>
    /// Overview rows for the current month, one per activity group, ordered by minutes descending,
    /// plus an optional trip-amount row.
    /// </summary>
    public ObservableCollection<ActivitySummaryRow> ByActivity { get; } = [];

    /// <summary>
    /// Rebuilt by LoadPendingSignaturesAsync on each activation.
    /// </summary>
    public ObservableCollection<PendingSignatureRow> PendingSignatures { get; } = [];

    /// <summary>Gibt es offene Unterschriften der letzten 30 Tage.</summary>
    [ObservableProperty]
    private bool _hasOpenSignatures;

    /// <summary>
    /// Count of pending signatures, formatted in the current culture.
    /// </summary>
    [ObservableProperty]
    private string _openSignatureText = "0";

    /// <summary>
    /// Newest first; cleared and refilled on each activation.
    /// </summary>
    public ObservableCollection<TimeEntryRow> Entries { get; } = [];

    [ObservableProperty]
    private bool _entriesEmpty;

    /// <summary>Fälle der Berichtsauswahl.</summary>
    [ObservableProperty]
    private string[] _caseOptions = [];

    /// <summary>
    /// Index into _reportCases. -1 means no case, which makes BuildRequest return null in case
    /// scope.
    /// </summary>
    [ObservableProperty]
    private int _caseIndex = -1;

    /// <summary>Jahre der Berichtsauswahl.</summary>
    [ObservableProperty]
    private string[] _yearOptions = [];

    /// <summary>
    /// The KPI strings are set only after a report build that no newer build has overtaken.
    /// </summary>
    [ObservableProperty]
    private string _kpiTotalHours = "";
    [ObservableProperty]
    private string _kpiTarget = "";
    [ObservableProperty]
    private string _kpiContact = "";
    [ObservableProperty]
    private string _kpiSigned = "";
    [ObservableProperty]
    private string _kpiClosed = "";

    [ObservableProperty]
    private string _reportTitle = "";
    /// <summary>
    /// Shows at most the first 12 characters of the report hash.
    /// </summary>
    [ObservableProperty]
    private string _reportHash = "";
    [ObservableProperty]
    private string _reportMessage = "";

    public ObservableCollection<ReportRow> ReportRows { get; } = [];

    /// <summary>
    /// False only when the invoice issuer status is PermissionRequired. It is reset on each
    /// overview load and before an e-invoice is created.
    /// </summary>
    [ObservableProperty]
    private bool _eInvoiceAllowed = true;

    [ObservableProperty]
    private string _eInvoiceHint = "";

    /// <summary>
    /// Formatted by Duration, for example "2 h 15 min".
    /// </summary>
    [ObservableProperty]
    private string _weekTotal = "0 min";

    [ObservableProperty]
    private string _monthTotal = "0 min";

    /// <summary>
    /// True when the overview has neither an activity row nor a trip row.
    /// </summary>
    [ObservableProperty]
    private bool _isEmpty;

    /// <summary>
    /// Übersicht / Erfassung / Berichte.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOverview), nameof(IsEntries), nameof(IsReports))]
    private int _segmentIndex;

    /// <summary>
    /// Values 0, 1 and 2 follow the segment order, and SelectSegment rejects any other value.
    /// </summary>
    public bool IsOverview => SegmentIndex == 0;
    public bool IsEntries => SegmentIndex == 1;
    public bool IsReports => SegmentIndex == 2;

    /// <summary>
    /// Stores the choice in the static session field. Switching to the reports segment after
    /// activation starts a new report build without awaiting it.
    /// </summary>
    partial void OnSegmentIndexChanged(int value)
    {
        _sessionSegment = value;
        if (value == 2 && _activated)
            _ = RefreshReportAsync();
    }

    /// <summary>Wechselt den Teilbereich (XAML-Accessor).</summary>
    public void SelectSegment(int index)
    {
        // Out-of-range indices are ignored, so no value outside IsOverview, IsEntries and
        // IsReports can be set.
        if (index is >= 0 and <= 2)
            SegmentIndex = index;
    }

    [RelayCommand]
    private void ShowSegment(string? index)
    {
        // The command parameter arrives as a string, and non-numeric values are ignored.
        if (int.TryParse(index, out int i)) SelectSegment(i);
    }

    [RelayCommand]
    private async Task NewTimeAsync()
    {
        // Passing null gives the editor no existing entry, so it edits a new one.
        await OpenEditorAsync(null);
    }

    /// <summary>
    /// Öffnet den Erfassungsdialog für einen neuen oder bestehenden Eintrag
    /// und lädt die Ansicht danach neu.
    /// </summary>
    private async Task OpenEditorAsync(WorkTimeEntry? existing)
    {
        // Archived cases are included only when an existing entry is edited. A case without an
        // alias shows the first 8 characters of its id string.
        var cases = (await _store.GetCasesAsync(includeArchived: existing is not null))
            .OrderBy(c => c.Alias, StringComparer.CurrentCultureIgnoreCase)
            .Select(c => new CaseOption(c.Id, string.IsNullOrWhiteSpace(c.Alias) ? c.Id.ToString()[..8] : c.Alias))
            .ToList();
        // Guid.Empty at index 0 stands for having no case.
        cases.Insert(0, new CaseOption(Guid.Empty, Localizer.T("Common_NoCase")));
        // The existing entry's activity type id is passed in, or null for a new entry.
        var activities = await ActivityTypeChoices.ForEntryAsync(_store, existing?.ActivityTypeId);
        WorkspaceSettings settings = await _store.GetSettingsAsync();
        var editor = new TimeEditorViewModel(_store, cases, activities, existing, settings.ServerUserId, false, null);
        // The editor is initialized before its window is shown, and the dialog is awaited until it
        // closes.
        await editor.InitializeAsync();
        await DesktopDialogs.ShowAsync(new TimeEditorWindow { DataContext = editor });
        // Reloads every segment after the dialog closes, whether or not anything was saved.
        await ActivateAsync();
    }

    /// <summary>
    /// Berichtsumfang: ein Fall oder die Arbeitszeit der Fachkraft.
    /// </summary>
    public string[] ScopeOptions { get; }

    /// <summary>
    /// Changing scope re-runs the report through OnScopeIndexChanged, unless the selectors are
    /// loading.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCaseScope))]
    private int _scopeIndex;

    /// <summary>Monatsübersicht, Jahresübersicht oder Gesamt.</summary>
    public string[] PeriodKindOptions { get; }

    /// <summary>
    /// 0 is month, 1 is year and 2 is total; the derived flags tell the view which selectors apply.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMonthPeriod), nameof(IsYearPeriod))]
    private int _periodKindIndex;

    /// <summary>
    /// Zero-based month, initialized from the clock.
    /// </summary>
    [ObservableProperty]
    private int _monthIndex;

    /// <summary>
    /// Index into _years, which runs from the current year downwards.
    /// </summary>
    [ObservableProperty]
    private int _yearIndex;

    /// <summary>Ausgeschriebene Monatsnamen der aktuellen Kultur.</summary>
    public string[] MonthOptions { get; }

    // Fall- und Jahresauswahl des Berichts.
    private readonly List<CaseOption> _reportCases = [];
    /// <summary>
    /// Parallel to YearOptions: entry i in the selector is _years[i].
    /// </summary>
    private readonly List<int> _years = [];

    public bool HasCaseScope => ScopeIndex == 0;
    public bool IsMonthPeriod => PeriodKindIndex == 0;
    /// <summary>
    /// The year selector applies to both month and year reports; only the total period has none.
    /// </summary>
    public bool IsYearPeriod => PeriodKindIndex is 0 or 1;

    /// <summary>
    /// Every selector change goes through RefreshIfReady, which does nothing while
    /// LoadReportSelectorsAsync runs and before the first activation.
    /// </summary>
    partial void OnScopeIndexChanged(int value) => RefreshIfReady();

    partial void OnCaseIndexChanged(int value) => RefreshIfReady();

    partial void OnPeriodKindIndexChanged(int value) => RefreshIfReady();

    partial void OnMonthIndexChanged(int value) => RefreshIfReady();

    partial void OnYearIndexChanged(int value) => RefreshIfReady();

    [ObservableProperty]
    private bool _reportClosed;

    /// <summary>Der Bericht stammt aus einem gespeicherten Stand.</summary>
    [ObservableProperty]
    private bool _reportFromSnapshot;

    [ObservableProperty]
    private bool _reportHashMismatch;

    /// <summary>
    /// Null after a failed build or when no case is selected, and every export command returns
    /// early then.
    /// </summary>
    public ActivityReport? CurrentReport => _report;

    [ObservableProperty]
    private bool _reportEmpty;

    [ObservableProperty]
    private bool _reportReady;

    [ObservableProperty]
    private bool _reportMessageIsError;

    /// <summary>
    /// Guards the export commands against overlapping runs and is cleared in their finally blocks.
    /// </summary>
    [ObservableProperty]
    private bool _exportBusy;

    /// <summary>
    /// True while the selectors are rewritten, so their change callbacks do not each start a report
    /// build.
    /// </summary>
    private bool _loadingSelectors;
    /// <summary>
    /// Set on first activation; before that, selector and segment changes start no report builds.
    /// </summary>
    private bool _activated;
    /// <summary>
    /// Incremented by each RefreshReportAsync call. A build whose captured value no longer matches
    /// discards its result.
    /// </summary>
    private int _reportGeneration;
    private ActivityReport? _report;
    /// <summary>
    /// Selectors must be loaded before RefreshReportAsync so that BuildRequest sees current cases
    /// and years. The flag is set first so that later selector changes trigger refreshes.
    /// </summary>
    public async Task ActivateAsync()
    {
        _activated = true;
        await LoadOverviewAsync();
        await LoadPendingSignaturesAsync();
        await LoadEntriesAsync();
        await LoadReportSelectorsAsync();
        await RefreshReportAsync();
    }

    private async Task LoadOverviewAsync()
    {
        DateOnly today = _clock.Today;
        // The week starts on Monday. DayOfWeek counts Sunday as 0, so (d+6)%7 gives the days since
        // Monday: Sunday goes back (0+6)%7 = 6 days, Wednesday goes back (3+6)%7 = 2 days, and
        // Monday goes back 0.
        DateOnly weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        DateOnly monthStart = new(today.Year, today.Month, 1);
        // Both ranges end at today.
        var week = await _store.GetWorkTimeInRangeAsync(weekStart, today);
        var month = await _store.GetWorkTimeInRangeAsync(monthStart, today);

        WeekTotal = Duration(week.Sum(e => e.Minutes));
        MonthTotal = Duration(month.Sum(e => e.Minutes));

        // Geld ist geschützt: Beträge entstehen nur mit dem Recht dazu.
        bool canViewAmounts = await BillingAccess.CanViewAmountsAsync(_store);
        WorkspaceSettings settings = await _store.GetSettingsAsync();
        // The e-invoice flag is refreshed from fresh settings on every overview load.
        RefreshEInvoiceAccess(settings);
        var activityList = await ActivityTypeChoices.AllAsync(_store);
        // Keyed by id for label lookups; ToDictionary throws if a duplicate id appears.
        var activities = activityList.ToDictionary(a => a.Id);
        // Rate-item cache shared by all groups of this load, so each item that is found is fetched
        // from the store once.
        var rateItems = new Dictionary<Guid, ServiceRateItem>();
        // Stays null without permission to view amounts, which leaves every amount cell empty and
        // skips the trip row.
        AmountContext? pricing = null;
        if (canViewAmounts)
        {
            // Reise über die Dokumentationsart und dieselbe
            // Abrechnungsgrundlage wie im Bericht — keine zweite Rechenregel.
            IReadOnlySet<Guid> travelIds = BillingTravel.TravelActivityTypeIds(activities.Values);
            // Settings are read again here, and the billing basis and the user id for trip charges
            // come from this copy.
            WorkspaceSettings s = await _store.GetSettingsAsync();
            BillingBasis basis = ManagedBillingBasis.For(s);
            // Trip charges cover the month so far, from its first day to today.
            IReadOnlyList<TripCharge> charges = await ChargeTripsAsync(
                monthStart, today, travelIds, basis, s.ServerUserId);
            pricing = new AmountContext(basis, travelIds, charges);
        }
        ByActivity.Clear();
        // Groups by activity type id. Entries without one share a single null-key group, which is
        // labelled by its first entry's kind.
        foreach (var group in month
                     .GroupBy(e => e.ActivityTypeId)
                     .OrderByDescending(g => g.Sum(x => x.Minutes)))
        {
            // Falls back to the kind label when the id is null or is not among the known activity
            // types.
            string label = group.Key is { } activityId
                              && activities.TryGetValue(activityId, out var activity)
                ? DomainLabels.Activity(activity)
                : Label(group.First().Kind);
            int minutes = group.Sum(x => x.Minutes);
            string amount = "";
            // A group's amount also includes the trip charges anchored to its entries.
            if (pricing is not null)
                amount = await ComputeAmountAsync(group, rateItems, pricing);
            ByActivity.Add(new ActivitySummaryRow(label, Duration(minutes), amount));
        }
        // Fahrtbeträge ohne Eintrag dieses Monats stehen in einer eigenen
        // Zeile — Fahrt und Leistung sind getrennte Posten.
        if (pricing is not null)
        {
            // Charges anchored to a month entry are already in that entry's group. Only unanchored
            // charges, or charges anchored outside this month's entries, land in this row, so no
            // charge is counted twice. Charges without an amount are dropped by OfType<decimal>.
            HashSet<Guid> monthIds = month.Select(e => e.Id).ToHashSet();
            var tripAmounts = pricing.Charges
                .Where(c => c.AnchorEntryId is not { } id || !monthIds.Contains(id))
                .Select(c => c.Amount).OfType<decimal>().ToList();
            // The row appears only if at least one charge has an amount. Example: 12.50 and 7.30
            // give "19.80 €", with the current culture's decimal separator.
            if (tripAmounts.Count > 0)
                ByActivity.Add(new ActivitySummaryRow(
                    Localizer.T("Billing_TripKilometres"), "",
                    $"{tripAmounts.Sum():0.00} €"));
        }
        IsEmpty = ByActivity.Count == 0;
    }

    /// <summary>Offene Signaturen der letzten 30 Tage, neueste zuerst.</summary>
    private async Task LoadPendingSignaturesAsync()
    {
        DateOnly today = _clock.Today;
        // From today minus 29 through today is 30 days, today included.
        var entries = await _store.GetWorkTimeInRangeAsync(today.AddDays(-29), today);
        // OpenSignatureCounter.IsOpen decides what counts as open for both the list and its count.
        // Entries without a start time sort last within their day.
        var pending = entries
            .Where(OpenSignatureCounter.IsOpen)
            .OrderByDescending(e => e.Date)
            .ThenByDescending(e => e.StartTime ?? TimeOnly.MinValue)
            .ToList();
        // Archived cases are included so that older entries still show their alias. A blank alias
        // falls back to the no-case text.
        var cases = (await _store.GetCasesAsync(includeArchived: true))
            .ToDictionary(c => c.Id, c => c.Alias);
        var activities = (await ActivityTypeChoices.AllAsync(_store))
            .ToDictionary(a => a.Id);
        PendingSignatures.Clear();
        foreach (var entry in pending)
        {
            string caseName = entry.CaseId is { } id && cases.TryGetValue(id, out string? alias)
                              && !string.IsNullOrWhiteSpace(alias)
                ? alias!
                : Localizer.T("Common_NoCase");
            // The activity text is chosen in this order: a typed description, then the activity
            // type's label when its id resolves, then the kind label.
            string activity = string.IsNullOrWhiteSpace(entry.ActivityDescription)
                && entry.ActivityTypeId is { } action
                && activities.TryGetValue(action, out var found)
                ? DomainLabels.Activity(found)
                : string.IsNullOrWhiteSpace(entry.ActivityDescription)
                    ? Label(entry.Kind)
                    : entry.ActivityDescription!;
            // The date uses the culture's short date pattern, unlike the fixed dd.MM.yyyy of the
            // entry list.
            string detail = entry.Date.ToString("d", CultureInfo.CurrentCulture)
                            + " · " + Duration(entry.Minutes) + " · " + activity;
            PendingSignatures.Add(new PendingSignatureRow(entry.Id, caseName, detail));
        }
        OpenSignatureText = pending.Count.ToString(CultureInfo.CurrentCulture);
        HasOpenSignatures = pending.Count > 0;
    }

    [RelayCommand]
    private async Task OpenPendingSignatureAsync(PendingSignatureRow? row)
    {
        // A null row is ignored, and an entry the store no longer returns opens nothing.
        if (row is null) return;
        // Öffnet den Eintrag zur Unterschrift im Erfassungsdialog.
        if (await _store.WorkTimeEntries.GetAsync(row.Id) is { } entry)
            await OpenEditorAsync(entry);
    }

    private async Task LoadEntriesAsync()
    {
        DateOnly today = _clock.Today;
        // The window runs from 90 days ago to tomorrow, so entries dated one day ahead still
        // appear.
        var items = await _store.GetWorkTimeInRangeAsync(today.AddDays(-90), today.AddDays(1));
        var activityList = await ActivityTypeChoices.AllAsync(_store);
        var activities = activityList.ToDictionary(a => a.Id);
        var cases = (await _store.GetCasesAsync(includeArchived: true))
            .ToDictionary(c => c.Id, c => c.Alias);
        // Gesperrte und fremde Einträge werden in der Zeile markiert.
        var locked = await new TimeEntryLockService(_store).LockedEntryIdsAsync(items);
        // A null user id makes every entry count as one's own in IsForeignEntry.
        Guid? me = (await _store.GetSettingsAsync()).ServerUserId;
        // Trips are loaded only if some entry refers to one, over a window one day wider on each
        // side than the entries. Otherwise an empty dictionary makes every trip lookup miss.
        var trips = items.Any(e => e.TripId is not null)
            ? (await _store.GetTripsInRangeAsync(
                today.AddDays(-91), today.AddDays(2))).ToDictionary(t => t.Id)
            : [];
        Entries.Clear();
        foreach (var e in items.OrderByDescending(e => e.Date)
                     .ThenByDescending(e => e.StartTime ?? TimeOnly.MinValue))
        {
            // A missing id is looked up as Guid.Empty. If no type has that id, activity stays null
            // and the kind label is used.
            activities.TryGetValue(e.ActivityTypeId ?? Guid.Empty, out var activity);
            string activityName = activity is null
                ? Label(e.Kind)
                : DomainLabels.Activity(activity);
            // With a description, the description becomes the subject and the activity name moves
            // into the detail line. Without one, the activity name is the subject.
            string subject = string.IsNullOrWhiteSpace(e.ActivityDescription) ? activityName : e.ActivityDescription;
            // A case not found in the dictionary gives an empty name and no detail part.
            string caseName = e.CaseId is { } id && cases.TryGetValue(id, out string? alias) ? alias! : "";
            var detailParts = new List<string>();
            if (!string.IsNullOrWhiteSpace(e.ActivityDescription)) detailParts.Add(activityName);
            if (caseName.Length > 0) detailParts.Add(caseName);
            // Die Fahrt eines Fahrtenbuch-Eintrags ist am
            // Eintrag sichtbar.
            if (e.TripId is { } tid && trips.TryGetValue(tid, out var trip))
                detailParts.Add(string.Format(CultureInfo.CurrentCulture,
                    Localizer.T("Trip_ListBadge"), trip.Kilometers.ToString("0.0", CultureInfo.CurrentCulture)));
            // Detail parts are joined with " · " in this order: activity, case, trip badge, note.
            if (!string.IsNullOrWhiteSpace(e.Note)) detailParts.Add(e.Note!);
            // Der *wirksame* Kontakt.
            ContactMode contact = ContactModeResolver.Effective(e, activity?.TechnicalCode);
            // Localization keys use the enum's integer value; for example, contact mode 1 gives
            // "ContactMode_1".
            Entries.Add(new TimeEntryRow(
                e.Id,
                e.Date.ToString("dd.MM.yyyy"),
                subject,
                string.Join(" · ", detailParts),
                Duration(e.Minutes),
                Localizer.T("ContactMode_" + ((int)contact).ToString()),
                Localizer.T("Signature_State_" + ((int)e.SignatureState).ToString()),
                e.SignatureState,
                locked.Contains(e.Id),
                IsForeignEntry(e, me)));
        }
        EntriesEmpty = Entries.Count == 0;
    }

    /// <summary>
    /// Ein Eintrag ist *fremd*, wenn er einem anderen Teammitglied gehört.
    /// Ohne bekannten Eigner oder Anwender gilt er als eigener Eintrag.
    /// </summary>
    public static bool IsForeignEntry(WorkTimeEntry entry, Guid? currentUserId)
        => entry.OwnerUserId is { } owner && currentUserId is { } me && owner != me;

    [RelayCommand]
    private async Task EditEntryAsync(TimeEntryRow? row)
    {
        // Refetches the entry by id, so the editor works on stored data rather than the row's
        // display strings.
        if (row is null) return;
        // Bearbeiten öffnet den bestehenden Eintrag im selben Dialog wie die
        // Neuerfassung.
        if (await _store.WorkTimeEntries.GetAsync(row.Id) is { } existing)
            await OpenEditorAsync(existing);
    }

    // ---- Berichte (Wahlfelder, kein Datumsprosa) ---------

    private void RefreshIfReady()
    {
        // The build is not awaited; overlapping builds are sorted out by the generation counter.
        if (!_loadingSelectors && _activated)
            _ = RefreshReportAsync();
    }

    /// <summary>
    /// Füllt die Fall- und Jahresauswahl neu; eine bestehende Auswahl bleibt
    /// erhalten, solange sie noch vorhanden ist.
    /// </summary>
    private async Task LoadReportSelectorsAsync()
    {
        // Set before any selector property changes, and reset in finally even if the store throws.
        _loadingSelectors = true;
        try
        {
            // Ist der bisher gewählte Fall noch vorhanden, bleibt er gewählt.
            Guid? keepCase = CaseIndex >= 0 && CaseIndex < _reportCases.Count
                ? _reportCases[CaseIndex].Id : null;
            // The selected id was captured before the list is cleared. Example: if re-sorting
            // moves the chosen case from index 3 to 5, FindIndex returns 5 and it stays selected.
            // If the case is gone, index 0 is chosen, or -1 when there are no cases.
            _reportCases.Clear();
            // Alle Fälle, auch archivierte.
            foreach (var c in (await _store.GetCasesAsync(includeArchived: true)).OrderBy(c => c.Alias, StringComparer.CurrentCultureIgnoreCase))
                _reportCases.Add(new CaseOption(c.Id, string.IsNullOrWhiteSpace(c.Alias) ? c.Id.ToString()[..8] : c.Alias));
            // The options array is replaced before the index is set, so the bound list already
            // holds the new names.
            CaseOptions = _reportCases.Select(c => c.Name).ToArray();
            int kept = keepCase is { } cid ? _reportCases.FindIndex(c => c.Id == cid) : -1;
            CaseIndex = kept >= 0 ? kept : (_reportCases.Count > 0 ? 0 : -1);

            // Jahre vom aktuellen bis zum Jahr des frühesten Eintrags.
            int thisYear = _clock.Today.Year;
            // Starts at the current year, so the list always holds it, even with no entries or
            // only entries dated in later years.
            int earliest = thisYear;
            // Every entry is loaded just to find the earliest year.
            var all = await _store.WorkTimeEntries.AllAsync();
            if (all.Count > 0)
                earliest = Math.Min(earliest, all.Min(e => e.Date.Year));
            // The selected year's value, not its index, is kept across the rebuild; it defaults to
            // the current year.
            int priorYear = YearIndex >= 0 && YearIndex < _years.Count
                ? _years[YearIndex] : thisYear;

            _years.Clear();
            // Descending order: with current year Y and the earliest entry in Y-2, the list is Y,
            // Y-1, Y-2 and index 0 is Y.
            for (int y = thisYear; y >= earliest; y--)
                _years.Add(y);
            // The invariant culture keeps years free of group separators.
            YearOptions = _years.Select(y => y.ToString(CultureInfo.InvariantCulture)).ToArray();
            int keptYear = _years.IndexOf(priorYear);
            // A generated property notifies only on a real change, so going through -1 makes the
            // selector receive the index again after YearOptions was replaced. The refresh
            // callbacks stay muted by _loadingSelectors.
            YearIndex = -1;   // erzwingt die Änderungsmeldung der Auswahl
            YearIndex = keptYear >= 0 ? keptYear : 0;
        }
        finally
        {
            _loadingSelectors = false;
        }
    }

    /// <summary>Die Berichtsanfrage zur sichtbaren Auswahl, oder null ohne Fall.</summary>
    public ActivityReportRequest? BuildRequest()
    {
        // Only index 1 is worker scope; every other value is case scope.
        var scope = ScopeIndex == 1 ? ActivityReportScope.Worker : ActivityReportScope.Case;
        Guid? caseId = null;
        if (scope == ActivityReportScope.Case)
        {
            // Case scope without a valid selection returns null, which RefreshReportAsync shows as
            // the no-case message.
            if (CaseIndex < 0 || CaseIndex >= _reportCases.Count)
                return null;
            caseId = _reportCases[CaseIndex].Id;
        }
        // An invalid year index falls back to the current year.
        int year = YearIndex >= 0 && YearIndex < _years.Count
            ? _years[YearIndex] : _clock.Today.Year;
        // Month index -1 (nothing selected) is clamped to January, and index 11 is December.
        ReportPeriod period = PeriodKindIndex switch
        {
            0 => ReportPeriod.Month(year, Math.Clamp(MonthIndex + 1, 1, 12)),
            1 => ReportPeriod.Year(year),
            _ => ReportPeriod.Total
        };
        // Worker scope always sends a null case id, which later stops e-invoice creation with the
        // select-case message.
        return new ActivityReportRequest(scope, period, caseId, null);
    }

    /// <summary>
    /// Baut den Bericht zur aktuellen Auswahl neu — bei jeder Auswahländerung
    /// oder wenn sich die Daten ändern. Ein überholter Lauf verwirft sein Ergebnis.
    /// </summary>
    public async Task RefreshReportAsync()
    {
        // The generation is captured before the first await, and the result is compared against
        // the latest value once the await returns.
        int generation = ++_reportGeneration;
        var request = BuildRequest();
        // This path returns before any await, so nothing can overtake it. Clearing _report stops
        // exports and report signatures.
        if (request is null)
        {
            _report = null;
            ReportRows.Clear();
            ReportReady = false;
            ReportEmpty = false;
            ReportMessage = Localizer.T("Report_NoCase");
            ReportMessageIsError = false;
            return;
        }
        ActivityReport report;
        try
        {
            report = await _exporter.BuildAsync(request);
        }
        catch (Exception ex)
        {
            // Die alte Vorschau steht für nichts ein, was die Anzeige nun
            // zeigt — sonst hingen alte und angezeigte Berichte auseinander.
            if (generation != _reportGeneration) return;
            // Clearing _report makes the export commands return early until a later build
            // succeeds.
            _report = null;
            ReportRows.Clear();
            ReportReady = false;
            ReportMessage = string.Format(
                Localizer.T("Report_ExportFailed"), GalneRen.Desktop.Localization.ErrorText.For(ex));
            ReportMessageIsError = true;
            return;
        }
        // A newer call has started since this one, so its result wins and this one leaves the view
        // untouched.
        if (generation != _reportGeneration) return;
        _report = report;
        ReportRows.Clear();
        // Only worker reports fill the case column, because a case-scope request names a single
        // case.
        bool worker = report.Request.Scope == ActivityReportScope.Worker;
        foreach (var e in report.Entries)
        {
            // Times are formatted as 24-hour HH:mm with an escaped colon, and a missing start or
            // end gives an empty cell.
            ReportRows.Add(new ReportRow(
                e.Id,
                e.Date.ToString("dd.MM.yyyy"),
                e.DisplayText,
                e.Start?.ToString(@"HH\:mm") ?? "",
                e.End?.ToString(@"HH\:mm") ?? "",
                ActivityReportDocument.Hours(e.Minutes),
                Localizer.T("ContactMode_" + ((int)e.ContactMode).ToString()),
                Localizer.T("Signature_State_" + ((int)e.SignatureState).ToString()),
                worker ? e.CaseLabel ?? "" : "",
                e.IsLocked,
                e.SignatureState == SignatureState.Signed));
        }
        // Hours are formatted by ActivityReportDocument, the same helper used for the row cells.
        KpiTotalHours = ActivityReportDocument.Hours(report.TotalMinutes) + " h";
        // Without a target the KPI shows the no-target text. With one it shows the target first,
        // then the total.
        KpiTarget = report.TargetMinutes is int target
            ? ActivityReportDocument.Hours(target) + " / " + ActivityReportDocument.Hours(report.TotalMinutes) + " h"
            : Localizer.T("Report_NoTarget");
        KpiContact = $"{report.FaceToFacePercent} % / {report.IndirectPercent} %";
        KpiSigned = $"{report.SignedCount} / {report.EntryCount}";
        ReportClosed = report.IsClosed;
        ReportFromSnapshot = report.FromSnapshot;
        ReportHashMismatch = report.HashMismatch;
        KpiClosed = report.IsClosed ? Localizer.T("Report_Yes") : Localizer.T("Report_No");
        string scopeName = report.Request.Scope == ActivityReportScope.Worker
            ? (report.Context.WorkerName ?? Localizer.T("Report_ScopeWorker"))
            : (report.Context.CaseAlias ?? "");
        ReportTitle = $"{Localizer.T("Report_FileTitle")} · {scopeName} · "
                      + ActivityReportExportService.PeriodLabel(
                          report.Request.Period, CultureInfo.CurrentCulture, Localizer.T("Report_PeriodTotal"));
        // Report_HashLabel is a format string that receives at most the first 12 hash characters;
        // a shorter hash is shown whole.
        ReportHash = string.Format(Localizer.T("Report_HashLabel"),
            report.Hash[..Math.Min(12, report.Hash.Length)]);
        // ReportEmpty and ReportReady are set last, after every KPI field is filled.
        ReportEmpty = report.EntryCount == 0;
        ReportReady = true;
        ReportMessage = "";
        ReportMessageIsError = false;
    }

    /// <summary>
    /// Springt in die Berichte und zeigt den Gesamtbericht des angegebenen Falls.
    /// </summary>
    public async Task ShowReportsForCaseAsync(Guid caseId)
    {
        // Activation loads the selectors, so _reportCases is filled before the case lookup.
        if (!_activated)
            await ActivateAsync();
        // The flag mutes the three selector callbacks so that they don't each start a build.
        _loadingSelectors = true;
        ScopeIndex = 0;
        PeriodKindIndex = 2;
        // An unknown case gives -1, so the build shows the no-case message.
        CaseIndex = _reportCases.FindIndex(c => c.Id == caseId);
        _loadingSelectors = false;
        // If this changes the segment after activation, OnSegmentIndexChanged starts a build as
        // well. The explicit call covers a segment that was already 2, and the generation counter
        // keeps only the latest build.
        SegmentIndex = 2;
        await RefreshReportAsync();
    }

    /// <summary>
    /// Die für die Beträge nötigen Konditionen — in <i>einem</i> Snapshot.
    /// </summary>
    private sealed record AmountContext(BillingBasis Basis, IReadOnlySet<Guid> TravelActivityIds,
        IReadOnlyList<TripCharge> Charges)
    {
        /// <summary>Fahrtbeträge je verankertem Eintrag.</summary>
        public ILookup<Guid, TripCharge> ByAnchor { get; } = Charges
            .Where(c => c.AnchorEntryId is not null)
            .ToLookup(c => c.AnchorEntryId!.Value);
    }

    /// <summary>
    /// Fahrtbeträge des Zeitraums — je Fall der Fahrten berechnet und auf
    /// den Zeitraum beschränkt.
    /// </summary>
    private async Task<IReadOnlyList<TripCharge>> ChargeTripsAsync(
        DateOnly from, DateOnly to, IReadOnlySet<Guid> travelIds,
        BillingBasis basis, Guid? localUserId)
    {
        var result = new List<TripCharge>();
        var trips = await _store.GetTripsInRangeAsync(from, to);
        // Trips without a case are skipped, and each case is charged once however many of its
        // trips fall in the range. Only charges dated from "from" to "to", both ends included, are
        // kept.
        foreach (Guid caseId in trips.Where(t => t.CaseId is not null).Select(t => t.CaseId!.Value).Distinct())
            result.AddRange((await BillingTravel.ChargeCaseTripsAsync(
                    _store, caseId, travelActivityTypeIds: travelIds, basis: basis, localUserId: localUserId))
                .Where(c => c.Date >= from && c.Date <= to));
        return result;
    }

    /// <summary>
    /// Betrag einer Tätigkeitsgruppe: je Eintrag über <see cref="EntryBilling"/> (die
    /// Vertragsposition vor dem Standardsatz) plus die am Eintrag verankerten Fahrtbeträge; leer,
    /// wenn kein Eintrag einen Betrag ergibt.
    /// </summary>
    private async Task<string> ComputeAmountAsync(IEnumerable<WorkTimeEntry> entries,
        Dictionary<Guid, ServiceRateItem> rateItems, AmountContext pricing)
    {
        // Stays null until some entry or charge yields an amount, so a group with nothing priced
        // shows an empty cell instead of "0.00 €".
        decimal? total = null;
        foreach (var entry in entries)
        {
            ServiceRateItem? item = null;
            // The shared cache is checked first. A miss fetches the item from the store and caches
            // it only if found. An entry without a rate item id leaves item null.
            if (entry.RateItemId is { } itemId && !rateItems.TryGetValue(itemId, out item))
            {
                item = await _store.ServiceRateItems.GetAsync(itemId);
                if (item is not null) rateItems[itemId] = item;
            }
            // An entry counts as travel when its activity type id is among the travel activity
            // ids.
            bool isTravel = entry.ActivityTypeId is { } typeId && pricing.TravelActivityIds.Contains(typeId);
            // A null result or a null amount from EntryBilling adds nothing.
            if (EntryBilling.Compute(entry, item, pricing.Basis, isTravel)?.Amount is { } amount)
                total = (total ?? 0) + amount;
            // ByAnchor yields nothing for an entry with no anchored charge. Example: an entry
            // amount of 40.00 plus a trip of 12.50 gives "52.50 €".
            foreach (var charge in pricing.ByAnchor[entry.Id])
                if (charge.Amount is { } tripAmount)
                    total = (total ?? 0) + tripAmount;
        }
        return total is { } sum ? $"{sum:0.00} €" : "";
    }

    /// <summary>
    /// Looks up the kind's text by its integer value, for example "Work_2", in the current UI
    /// language.
    /// </summary>
    private static string Label(WorkTimeKind kind)
        => Strings.Get("Work_" + ((int)kind).ToString(), Localizer.Instance.LanguageIndex);

    private static string Duration(int minutes)
    {
        // Under an hour shows minutes only, so 45 gives "45 min". Otherwise it shows whole hours
        // and the remainder: 135 gives "2 h 15 min" and 60 gives "1 h 0 min".
        if (minutes < 60)
            return $"{minutes} min";
        return $"{minutes / 60} h {minutes % 60} min";
    }

    // ---- Export und Vorbereitung --------------------

    /// <summary>Gibt die E-Rechnung nur frei, wenn die Rolle des
    /// Rechnungsstellers passt.</summary>
    private void RefreshEInvoiceAccess(WorkspaceSettings settings)
    {
        var issuer = InvoiceIssuerSync.Resolve(settings);
        // Only the missing-permission status hides e-invoicing here. Creation checks CanCreate separately
        // below.
        EInvoiceAllowed = issuer.Status != InvoiceIssuerStatus.PermissionRequired;
        EInvoiceHint = EInvoiceAllowed ? ""
            : Localizer.T("EI_PermissionRequired");
    }

    [RelayCommand]
    private async Task CreateEInvoiceAsync()
    {
        // Settings are reloaded so that both the issuer check and the visible flag reflect the
        // current state, not the last overview load.
        WorkspaceSettings settings = await _store.GetSettingsAsync();
        RefreshEInvoiceAccess(settings);
        var issuerCheck = InvoiceIssuerSync.Resolve(settings);
        // This is a check separate from EInvoiceAllowed, and each failing status maps to its own
        // message key.
        if (!issuerCheck.CanCreate)
        {
            ReportMessage = Localizer.T(EInvoiceViewModel.IssuerUnavailableKey(issuerCheck.Status));
            ReportMessageIsError = true;
            return;
        }
        // The feature gate runs after the issuer check, and a false result ends the command
        // without a message here.
        if (!await DesktopProGate.EnsureAsync(ProFeature.EInvoice)) return;
        // Requires a built case-scope report; a null report or worker scope ends with the
        // select-case message.
        if (_report?.Request.CaseId is not { } caseId)
        {
            ReportMessage = Localizer.T("EI_SelectCase");
            ReportMessageIsError = true;
            return;
        }
        bool canViewAmounts = await BillingAccess.CanViewAmountsAsync(_store);
        InvoiceDraft draft = await _exporter.BuildInvoiceDraftAsync(_report, canViewAmounts);
        // Uses the Leitweg-ID store from the app services when one is registered, otherwise a new
        // in-memory store.
        var leitwegStore = App.Services?.GetService(typeof(ILeitwegIdStore)) as ILeitwegIdStore
            ?? new InMemoryLeitwegIdStore();
        // The draft and period come from the displayed report, so the invoice matches what is on
        // screen.
        var vm = new EInvoiceViewModel(
            _store, _clock, draft, caseId, _report.Request.Period, leitwegStore);
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new EInvoiceWindow { DataContext = vm });
    }

    [RelayCommand]
    private async Task ExportInvoiceDraftAsync()
    {
        // Needs a built report, and returns early while another export runs.
        if (_report is null || ExportBusy) return;
        ExportBusy = true;
        try
        {
            bool canViewAmounts = await BillingAccess.CanViewAmountsAsync(_store);
            InvoiceDraft draft = await _exporter.BuildInvoiceDraftAsync(
                _report, canViewAmounts);
            // The draft is always exported as JSON, and the invoice title goes into the file name.
            byte[] bytes = ActivityReportExportService.SerializeInvoiceDraft(draft);
            string fileName = ActivityReportExportService.FileName(
                _report, Localizer.T("Report_InvoiceTitle"), ExportFormat.Json);

            await DeliverAsync(bytes, fileName, ExportFormat.Json,
                Localizer.T("Report_InvoiceTitle"));
        }
        catch (Exception ex)
        {
            // Failures go to the report message line instead of propagating.
            ReportMessage = string.Format(
                Localizer.T("Report_ExportFailed"), GalneRen.Desktop.Localization.ErrorText.For(ex));
            ReportMessageIsError = true;
        }
        finally
        {
            ExportBusy = false;
        }
    }

    // ---- Berichtsunterschriften ----------------------------

    /// <summary>Unterschriften für den aktuellen Bericht.</summary>
    public DocumentSignatureCollector ReportSignatures { get; }

    /// <summary>
    /// Re-raised by the Changed handler wired in the constructor.
    /// </summary>
    public bool HasReportSignatures => ReportSignatures.HasAny;
    public bool HasNoReportSignatures => !ReportSignatures.HasAny;

    private static async Task ShowSignatureDialogAsync(DocumentSignatureViewModel vm)
    {
        // The owner is the main window under a classic desktop lifetime, otherwise null.
        Window? owner = (Application.Current?.ApplicationLifetime
                as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        await DesktopDialogs.ShowAsync(new SignatureWindow { DataContext = vm }, owner);
    }

    /// <summary>«Als Praxis unterschreiben» — der Name kommt aus den
    /// Praxisangaben.</summary>
    [RelayCommand]
    private async Task SignReportAsPractitionerAsync()
    {
        // The practitioner's name comes from the stored professional name, and ReportTitle names
        // the document being signed.
        if (_report is null) return;
        WorkspaceSettings settings = await _store.GetSettingsAsync();
        await ReportSignatures.CollectAsync(ReportTitle,
            settings.ProfessionalName, DocumentSignerRole.Practitioner);
    }

    /// <summary>«Als Sorgeberechtigte unterschreiben» lässt den Namen frei.</summary>
    [RelayCommand]
    private async Task AddReportGuardianSignatureAsync()
    {
        // The guardian's name is passed empty.
        if (_report is not null)
            await ReportSignatures.CollectAsync(ReportTitle,
                "", DocumentSignerRole.Guardian);
    }

    [RelayCommand]
    private void RemoveReportSignature(DocumentSignatureRow? row) => ReportSignatures.Remove(row);

    [RelayCommand]
    private Task ExportPdfAsync() => ExportAsync(ExportFormat.Pdf);

    [RelayCommand]
    private Task ExportXlsxAsync() => ExportAsync(ExportFormat.Xlsx);

    [RelayCommand]
    private Task ExportCsvAsync() => ExportAsync(ExportFormat.Csv);

    /// <summary>
    /// Export des angezeigten Berichts. <i>Ein</i> Dokument mit <i>einem</i>
    /// Hash für Anzeige und Datei. Archivkopie nur im Fallbezug.
    /// </summary>
    private async Task ExportAsync(ExportFormat format)
    {
        // Ein zweiter Export-Tastendruck läuft nie neben einem laufenden Lauf.
        if (_report is null || ExportBusy) return;
        // Rendering rebuilds from this captured request through RenderStampedAsync, while the file
        // name comes from _report.
        var request = _report.Request;
        // Ein nicht abgeschlossener Bericht fragt, ob endgültig oder als
        // Entwurf exportiert wird.
        bool unstamped = false;
        // Only PDF exports of a report that is not closed ask first; every other export keeps
        // unstamped false.
        if (format == ExportFormat.Pdf && !_report.IsClosed)
        {
            Window? ownerWindow = (Application.Current?.ApplicationLifetime
                    as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            // With no main window to own the dialog, the export stops without a message.
            if (ownerWindow is null) return;
            var answer = new ConfirmWindow(
                Localizer.T("Report_DraftPromptTitle"),
                Localizer.T("Report_DraftPrompt"),
                Localizer.T("Report_ExportFinal"),
                Localizer.T("Report_ExportDraft"));
            // Der modale Dialog zählt für die Sperre bei Inaktivität.
            (Application.Current as App)?.TrackDialogForLock(answer);
            // The dialog's boolean result is passed on as the unstamped flag.
            unstamped = await answer.ShowDialog<bool>(ownerWindow);
        }
        // Busy is set only after the dialog, just before rendering.
        ExportBusy = true;
        try
        {
            // The signatures collected so far go into both the rendering and the library copy.
            var signatures = ReportSignatures.Items;
            string fileName = ActivityReportExportService.FileName(
                _report, Localizer.T("Report_FileTitle"), format);
            var rendering = await _exporter.RenderStampedAsync(
                request, format, unstamped, signatures);

            bool saved = await DeliverAsync(rendering.Bytes, fileName, format,
                Localizer.T("Report_FileTitle"), signatures);
            // The export is recorded only when the rendering carries an identification and
            // delivery succeeded, meaning a file was saved or a library copy was stored.
            if (rendering.Identification is not null && saved)
            {
                await _exporter.RecordAsync(rendering, fileName);
                // Appends the record number and version to the delivery message that DeliverAsync
                // has just set.
                ReportMessage = (ReportMessage + " " + string.Format(
                    Localizer.T("Report_RecordNumber"),
                    rendering.Identification.Number, rendering.Identification.Version)).Trim();
            }
        }
        catch (Exception ex)
        {
            ReportMessage = string.Format(
                Localizer.T("Report_ExportFailed"), GalneRen.Desktop.Localization.ErrorText.For(ex));
            ReportMessageIsError = true;
        }
        finally
        {
            ExportBusy = false;
        }
    }

    /// <summary>
    /// Stellt die erzeugte Datei bereit: Speichern-unter und, im Fallbezug,
    /// die Kopie in der Dokumentenablage des Falls. Ohne
    /// Speicherauswahl wird die Kopie trotzdem abgelegt.
    /// </summary>
    /// <param name="bytes">Die zu speichernden Bytes.</param>
    /// <param name="fileName">Der vorgeschlagene Dateiname.</param>
    /// <param name="format">Das Ausgabeformat (für Erweiterung und Ablage).</param>
    /// <param name="titlePrefix">Erster Titelteil («Arbeitszeitenbericht» /«Rechnungsentwurf»);
    /// der Zeitraum folgt.</param>
    private async Task<bool> DeliverAsync(byte[] bytes, string fileName, ExportFormat format, string titlePrefix,
        IReadOnlyList<Core.Domain.Export.CapturedSignature>? signatures = null)
    {
        // The current report is read once at the start.
        var report = _report;
        string? savedPath = await SaveWithPickerAsync(bytes, fileName, format);
        var messages = new List<string>();
        // Success means a saved file, a library copy, or both.
        bool succeeded = savedPath is not null;
        if (savedPath is not null)
            messages.Add(string.Format(Localizer.T("Report_Exported"), savedPath));
        // Die Kopie kommt aus derselben erzeugten Datei — dieselben
        // Bytes wie die Speicherdatei.
        if (report.Request.CaseId is { } caseId
            && (savedPath is not null || !PickerAvailable))
        {
            // Reached for case reports when the file was saved or no picker can be shown; a
            // cancelled picker skips the copy and returns false. The title is the prefix plus the
            // period label, and Trim drops the space if the label is empty.
            string title = (titlePrefix + " " + ActivityReportExportService.PeriodLabel(
                report.Request.Period, CultureInfo.CurrentCulture, Localizer.T("Report_PeriodTotal"))).Trim();
            // The signatures are stored together with the copy.
            await _exporter.StoreInLibraryAsync(caseId, title, fileName, format, bytes, signatures);
            messages.Add(Localizer.T("Report_LibraryStored"));
            // Signals other desktop views that stored data changed, since the case library gained
            // a document.
            DesktopEvents.RaiseDataChanged();
            succeeded = true;
        }
        // Replaces any earlier report message, and joins the messages with a space when both steps
        // ran.
        ReportMessage = string.Join(" ", messages);
        ReportMessageIsError = false;
        return succeeded;
    }

    /// <summary>
    /// Ob ein Auswahldialog überhaupt erreichbar ist.
    /// </summary>
    private static bool PickerAvailable =>
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow is not null;

    /// <summary>
    /// Speichern-unter per Avalonia-Auswahl; liefert den gewählten Pfad oder
    /// null, wenn nichts gespeichert wurde.
    /// </summary>
    private static async Task<string?> SaveWithPickerAsync(byte[] bytes, string fileName, ExportFormat format)
    {
        // Without a classic desktop main window no picker can be shown, and null is returned just
        // as for a cancel.
        Window? owner = (Application.Current?.ApplicationLifetime
                as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (owner is null) return null;

        // The extension sets both the default extension and a single file-type filter; for
        // example, "pdf" gives a "PDF" choice with the pattern "*.pdf".
        string extension = ActivityReportExportService.Extension(format);
        var options = new FilePickerSaveOptions
        {
            SuggestedFileName = fileName,
            DefaultExtension = extension,
            FileTypeChoices = [new FilePickerFileType(extension.ToUpperInvariant())
                                 { Patterns = [$"*.{extension}"] }]
        };
        // A null file from the picker means the user cancelled.
        IStorageFile? file = await owner.StorageProvider.SaveFilePickerAsync(options);
        if (file is null) return null;
        // await using disposes the stream after all the bytes are written.
        await using Stream stream = await file.OpenWriteAsync();
        await stream.WriteAsync(bytes);
        // Returns the local path when the storage item has one, otherwise only the file name,
        // which serves the message.
        return file.TryGetLocalPath() ?? file.Name;
    }
}
