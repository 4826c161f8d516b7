using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Billing;
using GalneRen.Core.Services.Reporting;

namespace GalneRen.Tests.Core;

/// <summary>Time tracking and the activity report: rounding, pricing and what a report counts.</summary>
public class BillingAndReportTests
{
    private static readonly Guid CaseId = Guid.NewGuid();
    private static readonly Guid VisitType = Guid.NewGuid();
    private static readonly ReportPeriod March = ReportPeriod.Month(2026, 3);

    private static ActivityReportEntry Entry(int day, int minutes, ContactMode mode = ContactMode.FaceToFace,
        Guid? caseId = null, BillingStatus status = BillingStatus.NotEvaluated, SignatureState signature = SignatureState.NotSigned) =>
        new(Guid.NewGuid(), new DateOnly(2026, 3, day), new TimeOnly(9, 0), null, minutes, "Hausbesuch", "Besuch",
            mode, signature, caseId ?? CaseId, "Familie Nord", null, null, VisitType, null, false, null, status);

    private static ServiceRateItem HourlyItem() => new()
    {
        RateAgreementId = Guid.NewGuid(),
        CaseId = CaseId,
        ActivityTypeId = VisitType,
        Name = "Fachleistungsstunde",
        BillingUnit = BillingUnit.Hour,
        UnitPrice = 60m,
        RoundingRule = RoundingRuleKind.RoundUpToIncrement,
        IncrementMinutes = 15,
    };

    [Fact]
    public void Minutes_are_rounded_by_the_rule_of_the_rate()
    {
        Assert.Equal(60, BillingCalculator.RoundMinutes(50, RoundingRuleKind.RoundUpToIncrement, 15));
        Assert.Equal(45, BillingCalculator.RoundMinutes(50, RoundingRuleKind.RoundDownToIncrement, 15));
        Assert.Equal(45, BillingCalculator.RoundMinutes(50, RoundingRuleKind.RoundNearestIncrement, 15));
        Assert.Equal(50, BillingCalculator.RoundMinutes(50, RoundingRuleKind.Exact, 15));
    }

    [Fact]
    public void Units_are_held_within_the_minimum_and_maximum()
    {
        Assert.Equal(0.5m, BillingCalculator.ComputeUnits(BillingUnit.Hour, 10, 0, RoundingRuleKind.Exact, 0, 0.5m, null));
        Assert.Equal(2m, BillingCalculator.ComputeUnits(BillingUnit.Hour, 300, 0, RoundingRuleKind.Exact, 0, null, 2m));
        Assert.Equal(12.5m, BillingCalculator.ComputeUnits(BillingUnit.Kilometer, 30, 12.5m, RoundingRuleKind.Exact, 0, null, null));
    }

    [Fact]
    public void A_contract_rate_wins_over_the_basis_and_an_excluded_entry_costs_nothing()
    {
        var entry = new WorkTimeEntry { Minutes = 50, Date = new DateOnly(2026, 3, 2) };
        var basis = new BillingBasis { HourlyRate = 100m, IncrementMinutes = 15 };

        var contract = EntryBilling.Compute(entry, HourlyItem(), basis, isTravel: false);
        Assert.Equal(new EntryCharge(1m, 60m, false), contract);

        var fromBasis = EntryBilling.Compute(entry, null, basis, isTravel: false);
        Assert.Equal(new EntryCharge(1m, 100m, true), fromBasis);

        entry.BillingStatus = BillingStatus.Excluded;
        Assert.Null(EntryBilling.Compute(entry, null, basis, isTravel: false));
    }

    [Fact]
    public void The_report_keeps_the_period_and_case_and_splits_contact_time()
    {
        var request = new ActivityReportRequest(ActivityReportScope.Case, March, CaseId, null);
        var entries = new[]
        {
            Entry(2, 90, signature: SignatureState.Signed),
            Entry(3, 30, ContactMode.Indirect),
            Entry(4, 45, caseId: Guid.NewGuid()),
            new ActivityReportEntry(Guid.NewGuid(), new DateOnly(2026, 4, 1), null, null, 60, "Hausbesuch", "", ContactMode.FaceToFace,
                SignatureState.NotSigned, CaseId, null, null, null, VisitType, null, false),
        };

        var report = ActivityReportBuilder.Build(request, entries);

        Assert.Equal(2, report.Entries.Count);
        Assert.Equal(120, report.TotalMinutes);
        Assert.Equal(90, report.FaceToFaceMinutes);
        Assert.Equal(30, report.IndirectMinutes);
        Assert.Equal(1, report.SignedCount);
        Assert.False(report.IsClosed);
    }

    [Fact]
    public void A_closed_month_marks_the_report_closed_until_it_is_reopened()
    {
        var request = new ActivityReportRequest(ActivityReportScope.Case, March, CaseId, null);
        var closure = new ActivityReportClosure
        {
            CaseId = CaseId,
            Scope = ClosureScope.Case,
            PeriodKind = ReportPeriodKind.Month,
            PeriodStart = new DateOnly(2026, 3, 1),
            State = ClosureState.Closed,
        };

        Assert.True(ActivityReportBuilder.Build(request, [Entry(2, 60)], closures: [closure]).IsClosed);
        Assert.NotNull(PeriodClosureRules.FindLock(new DateOnly(2026, 3, 20), CaseId, null, [closure]));

        closure.State = ClosureState.Reopened;
        Assert.False(ActivityReportBuilder.Build(request, [Entry(2, 60)], closures: [closure]).IsClosed);
        Assert.Null(PeriodClosureRules.FindLock(new DateOnly(2026, 3, 20), CaseId, null, [closure]));
    }

    [Fact]
    public void The_invoice_draft_prices_entries_by_their_rate_and_leaves_excluded_ones_out()
    {
        var request = new ActivityReportRequest(ActivityReportScope.Case, March, CaseId, null);
        var report = ActivityReportBuilder.Build(request,
            [Entry(2, 50), Entry(9, 50), Entry(10, 40, status: BillingStatus.Excluded)]);

        var draft = InvoiceDraftBuilder.Build(report, [HourlyItem()],
            new Dictionary<Guid, string> { [VisitType] = "Hausbesuch" }, includeAmounts: true);

        var line = Assert.Single(draft.Lines, l => l.IsBillable);
        Assert.Equal(2, line.EntryCount);
        Assert.Equal(2m, line.Units);
        Assert.Equal(120m, line.Amount);
        Assert.Equal(120m, draft.TotalAmount);
        Assert.Equal(0, draft.UnresolvedMinutes);
    }

    [Fact]
    public void Work_time_is_measured_against_the_monthly_quota_of_the_case()
    {
        var kase = new Case { Alias = "Familie Nord", Status = CaseStatus.Active, ApprovedMinutes = 600, QuotaPeriod = QuotaPeriod.Monthly };
        var today = new DateOnly(2026, 3, 20);
        var work = new[]
        {
            new WorkTimeEntry { CaseId = kase.Id, Date = new DateOnly(2026, 3, 2), Minutes = 400, Kind = WorkTimeKind.DirectContact },
            new WorkTimeEntry { CaseId = kase.Id, Date = new DateOnly(2026, 3, 9), Minutes = 260, Kind = WorkTimeKind.Documentation },
            new WorkTimeEntry { CaseId = kase.Id, Date = new DateOnly(2026, 2, 27), Minutes = 500, Kind = WorkTimeKind.DirectContact },
        };

        var inMonth = WorkTimeAggregator.InPeriod(work, QuotaPeriod.Monthly, today).ToList();
        var usage = WorkTimeAggregator.Contingent(kase, WorkTimeAggregator.Summarize(inMonth))!;
        Assert.Equal(660, usage.UsedMinutes);
        Assert.True(usage.IsOverBudget);
        Assert.Equal(0, usage.RemainingMinutes);

        var alerts = DeadlineRadar.Evaluate([kase], [], new Dictionary<Guid, IReadOnlyList<WorkTimeEntry>> { [kase.Id] = work }, today);
        Assert.Contains(alerts, a => a.Kind == DeadlineKind.QuotaExceeded && a.UsedMinutes == 660);
    }
}
