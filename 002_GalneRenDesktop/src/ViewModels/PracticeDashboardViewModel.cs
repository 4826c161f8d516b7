/*
 * Builds a monthly practice dashboard for one selected month. For that month it loads work-time
 * entries, trips and cases from the data store and builds an invoice draft per case.
 * PracticeDashboardCalculator turns these into formatted hours, kilometers, revenue, change
 * against the previous month and a top-cases list. ActivateAsync checks the license through
 * IsEnabled and only then sets the month and calls RefreshAsync, and the month commands shift
 * _month and refresh again. RefreshAsync also counts open signatures and quota-related deadline
 * alerts.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Billing;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class PracticeDashboardViewModel : ViewModelBase, IDesktopSection
{
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly ActivityReportExportService _reports;
    /// <summary>
    /// First day of the displayed month; default means not yet chosen, and both ActivateAsync and
    /// RefreshAsync then set it to the first day of the current month, so AddMonths keeps it on day
    /// 1.
    /// </summary>
    private DateOnly _month;

    [ObservableProperty] private bool _isLicensed;
    [ObservableProperty] private string _monthText;
    [ObservableProperty] private string _totalHours;
    [ObservableProperty] private string _directHours;
    [ObservableProperty] private string _travelHours;
    [ObservableProperty] private string _documentationHours;
    [ObservableProperty] private string _documentationShareText;
    [ObservableProperty] private string _kilometers;
    [ObservableProperty] private string _contacts;
    [ObservableProperty] private string _revenueText;
    [ObservableProperty] private string _hoursChangeText;
    [ObservableProperty] private string _revenueChangeText;
    [ObservableProperty] private string _unpricedText;
    [ObservableProperty] private bool _hasUnpriced;
    [ObservableProperty] private bool _amountsHidden;
    [ObservableProperty] private int _openSignatures;
    [ObservableProperty] private int _quotaWarnings;
    [ObservableProperty] private bool _canGoForward;
    [ObservableProperty] private bool _hasTopCases;

    public PracticeDashboardViewModel(IDataStore store, IClock clock, ActivityReportExportService reports)
    {
        _store = store;
        _clock = clock;
        _reports = reports;
        // The setter lets a different license check replace DesktopProGate.IsEnabled;
        // ActivateAsync calls it each time.
        IsEnabled = DesktopProGate.IsEnabled;
        TopCases = [];
        _monthText = _documentationShareText = string.Empty;
        // Placeholder values shown until the first refresh fills them.
        _totalHours = _directHours = _travelHours = _documentationHours = _kilometers = _contacts = "0";
        _revenueText = "—";
        _hoursChangeText = _revenueChangeText = _unpricedText = string.Empty;
    }

    public Func<ProFeature, bool> IsEnabled { get; set; }

    public ObservableCollection<PracticeCaseRow> TopCases { get; }

    public async Task ActivateAsync()
    {
        IsLicensed = IsEnabled(ProFeature.PracticeDashboard);
        // When unlicensed, nothing is loaded and the previously shown figures stay as they were.
        if (!IsLicensed)
        {
            return;
        }
        if (_month == default)
        {
            _month = new DateOnly(_clock.Today.Year, _clock.Today.Month, 1);
        }
        await RefreshAsync();
    }

    [RelayCommand]
    private Task ShowUpsell() => DesktopProGate.ShowAsync(ProFeature.PracticeDashboard);

    [RelayCommand]
    private async Task PreviousMonth()
    {
        _month = _month.AddMonths(-1);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task NextMonth()
    {
        // CanGoForward is only true while the shown month lies before the current month, so
        // navigation stops at the current month even if the command is invoked directly.
        if (!CanGoForward)
        {
            return;
        }
        _month = _month.AddMonths(1);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task OpenCase(PracticeCaseRow? row)
    {
        if (row is null)
        {
            return;
        }
        // The shell is looked up at call time; if there is no service provider or no registered
        // shell, the click does nothing.
        if (App.Services?.GetService(typeof(ShellViewModel)) is ShellViewModel shell)
        {
            await shell.OpenCaseAsync(row.CaseId);
        }
    }

    public DateOnly Month => _month;

    public async Task RefreshAsync()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        var today = _clock.Today;
        if (_month == default)
        {
            _month = new DateOnly(today.Year, today.Month, 1);
        }
        // With today in month M, viewing M-1 allows forward, while viewing M does not.
        CanGoForward = _month < new DateOnly(today.Year, today.Month, 1);
        MonthText = _month.ToString("MMMM yyyy", culture);

        // The same amount visibility is used for both months, so the revenue comparison is made on
        // equal terms.
        var includeAmounts = await BillingAccess.CanViewAmountsAsync(_store);
        AmountsHidden = !includeAmounts;

        var current = await FiguresAsync(_month, includeAmounts);
        var previous = await FiguresAsync(_month.AddMonths(-1), includeAmounts);

        TotalHours = Hours(current.Figures.TotalMinutes);
        DirectHours = Hours(current.Figures.DirectMinutes);
        TravelHours = Hours(current.Figures.TravelMinutes);
        DocumentationHours = Hours(current.Figures.DocumentationMinutes);
        // DocumentationShare is a fraction, so 0.237 is shown as 24.
        DocumentationShareText = string.Format(Localizer.T("PD_DocShareFormat"),
            (int)Math.Round(current.Figures.DocumentationShare * 100));
        Kilometers = current.Figures.Kilometers.ToString("0.#", culture);
        Contacts = current.Figures.Contacts.ToString(culture);
        // One part per revenue entry, each with its own currency, joined by " · "; an empty list
        // shows a dash.
        RevenueText = current.Figures.Revenue.Count == 0
            ? "—"
            : string.Join(" · ",
                current.Figures.Revenue.Select(r => r.Amount.ToString("N2", culture) + " " + r.Currency));

        HoursChangeText = Change(
            PracticeDashboardCalculator.ChangeRatio(current.Figures.TotalMinutes, previous.Figures.TotalMinutes));
        // Only EUR revenue enters the comparison; a month without EUR counts as 0, and other
        // currencies are ignored here.
        RevenueChangeText = Change(PracticeDashboardCalculator.ChangeRatio(
            (double)current.Figures.RevenueIn("EUR").GetValueOrDefault(),
            (double)previous.Figures.RevenueIn("EUR").GetValueOrDefault()));

        HasUnpriced = current.Figures.UnpricedMinutes > 0;
        UnpricedText = string.Format(Localizer.T("PD_UnpricedFormat"), Hours(current.Figures.UnpricedMinutes));

        TopCases.Clear();
        // largest is the sum of all listed case minutes, at least 1 to avoid dividing by zero, so
        // cases of 120 and 60 minutes get fractions 0.67 and 0.33.
        var largest = Math.Max(1, current.Cases.Sum(c => c.Minutes));
        foreach (var item in current.Cases)
        {
            TopCases.Add(new PracticeCaseRow(
                item.CaseId, item.CaseAlias, Hours(item.Minutes) + " h", (double)item.Minutes / largest));
        }
        HasTopCases = TopCases.Count > 0;

        OpenSignatures = await OpenSignatureCounter.CountAsync(_store, today);
        // Alerts are evaluated over all non-archived cases as of today, not only those with work
        // in the displayed month.
        var alerts = await DeadlineRow.EvaluateAsync(_store, await _store.GetCasesAsync(includeArchived: false), today);
        QuotaWarnings = alerts.Count(a =>
            a.Kind is DeadlineKind.QuotaHigh or DeadlineKind.QuotaExceeded or DeadlineKind.QuotaForecast);
    }

    private async Task<(PracticeMonthFigures Figures, IReadOnlyList<PracticeCaseHours> Cases)> FiguresAsync(
        DateOnly month, bool includeAmounts)
    {
        var start = month;
        // Last day of the month, so the range covers the whole month inclusively.
        var end = month.AddMonths(1).AddDays(-1);
        var settings = await _store.GetSettingsAsync();
        var me = settings.ServerUserId;
        // An entry is kept when it has no owner, when no server user is set, or when its owner is
        // this user.
        var entries = (await _store.GetWorkTimeInRangeAsync(start, end))
            .Where(e => e.OwnerUserId is null || me is null || e.OwnerUserId == me).ToList();
        var trips = await _store.GetTripsInRangeAsync(start, end);
        var cases = (await _store.GetCasesAsync(includeArchived: true))
            .ToDictionary(c => c.Id);
        var drafts = new List<InvoiceDraft>();
        // One report and draft per distinct case id that is present and non-empty; entries without
        // a case still count in Figures but add no revenue draft.
        foreach (var caseId in entries.Where(e => e.CaseId is { } id && id != Guid.Empty)
                                      .Select(e => e.CaseId!.Value).Distinct())
        {
            try
            {
                // A case whose report or draft throws InvalidOperationException is skipped and
                // contributes no draft.
                var report = await _reports.BuildAsync(new ActivityReportRequest(
                    ActivityReportScope.Case, ReportPeriod.Month(month), caseId, null));
                drafts.Add(await _reports.BuildInvoiceDraftAsync(report, includeAmounts));
            }
            catch (InvalidOperationException)
            {
            }
        }
        // The top-cases list is capped at 5 cases.
        return (PracticeDashboardCalculator.Figures(entries, trips, drafts),
            PracticeDashboardCalculator.TopCases(entries, cases, 5));
    }

    /// <summary>
    /// Minutes become hours with at most one decimal: 90 gives 1.5, 100 gives 1.7.
    /// </summary>
    private static string Hours(int minutes) => (minutes / 60.0).ToString("0.#",
        System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// A ratio of 0.125 rounds half-to-even to "+12", and -0.3 gives "−30" with a typographic
    /// minus; a null ratio shows the no-comparison text.
    /// </summary>
    private static string Change(double? ratio) => ratio is { } r
        ? string.Format(Localizer.T("PD_ChangeFormat"),
            (r >= 0 ? "+" : "−") + Math.Abs(Math.Round(r * 100)).ToString("0",
                System.Globalization.CultureInfo.CurrentCulture))
        : Localizer.T("PD_NoComparison");
}
