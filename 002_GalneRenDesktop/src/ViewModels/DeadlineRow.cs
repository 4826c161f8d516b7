using Avalonia.Media;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// One rendered entry of the <b>deadline radar</b>: a period end, meeting date or quota trend
/// the service computed, shaped into display text plus an accent colour and glyph.
/// </summary>
/// <remarks>
/// <para>
/// <b>One row, one formatting point.</b> The home page's radar and the Case page's alert
/// rail both show <see cref="DeadlineAlert"/>s, and each carries its own <c>Text</c> /
/// <c>Detail</c> bindings. Both build a <c>DeadlineRow</c>; this is the one place
/// the text for a deadline is written.
/// </para>
/// <para>
/// It is display shaping only - <see cref="DeadlineAlert"/> stays the record the service
/// returns, for persistence and the work list.
/// </para>
/// </remarks>
public sealed record DeadlineRow(Guid CaseId, string Title, string Detail,
    DeadlineSeverity Severity, DeadlineKind Kind)
{
    /// <summary>Accent colour of the row, by severity.</summary>
    public IBrush Accent => new SolidColorBrush(Color.Parse(Severity switch
    {
        DeadlineSeverity.Warning => "#B8862E",
        DeadlineSeverity.Critical => "#B3402F",
        _ => "#2F6DB3",
    }), 1d);

    /// <summary>Glyph shown beside the row, by severity.</summary>
    public string Glyph => Severity switch
    {
        DeadlineSeverity.Warning => "⏱",
        DeadlineSeverity.Critical => "!",
        _ => "i",
    };

    /// <summary>
    /// Builds the row an alert renders as, on the culture the UI is currently shown in.
    /// </summary>
    public static DeadlineRow From(DeadlineAlert alert)
    {
        ArgumentNullException.ThrowIfNull(alert);

        // The culture is read when the row is built, so built rows keep that culture's text and
        // dates.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        var date = alert.DueDate?.ToString("d", culture) ?? string.Empty;
        // Hours show only when both minute counts are present. For example, 450 and 600 render as
        // "7.5 / 10 h".
        var hours = alert.UsedMinutes is { } used && alert.ApprovedMinutes is { } approved
            ? $"{used / 60d:0.#} / {approved / 60d:0.#} h"
            : string.Empty;

        var title = alert.Kind switch
        {
            DeadlineKind.ApprovalEnding => string.Format(Localization.Localizer.T("Deadline_ApprovalEndingFormat"), Days(alert.DaysLeft)),
            DeadlineKind.ApprovalEnded => string.Format(Localization.Localizer.T("Deadline_ApprovalEndedFormat"), Math.Abs(alert.DaysLeft ?? 0)),
            DeadlineKind.ReviewUpcoming => string.Format(Localization.Localizer.T("Deadline_MeetingFormat"), Days(alert.DaysLeft)),
            DeadlineKind.ReviewDue => alert.DaysLeft is { } left && left < 0
                ? string.Format(Localization.Localizer.T("Deadline_ReviewOverdueFormat"), Math.Abs(left))
                : string.Format(Localization.Localizer.T("Deadline_ReviewDueFormat"), Days(alert.DaysLeft)),
            DeadlineKind.QuotaHigh => string.Format(Localization.Localizer.T("Deadline_QuotaHighFormat"), Percent(alert)),
            DeadlineKind.QuotaExceeded => Localization.Localizer.T("Deadline_QuotaExceeded"),
            _ => string.Format(Localization.Localizer.T("Deadline_QuotaForecastFormat"), alert.ProjectedExhaustion?.ToString("d", culture) ?? string.Empty),
        };

        var detail = alert.Kind is DeadlineKind.QuotaHigh or DeadlineKind.QuotaExceeded or DeadlineKind.QuotaForecast
            ? $"{alert.CaseAlias} · {hours}"
            : $"{alert.CaseAlias} · {date}";

        return new DeadlineRow(alert.CaseId, title, detail, alert.Severity, alert.Kind);
    }

    private static string Days(int? days) => days switch
    {
        null => string.Empty,
        0 => Localization.Localizer.T("Deadline_Today"),
        1 => Localization.Localizer.T("Deadline_Tomorrow"),
        _ => string.Format(Localization.Localizer.T("Deadline_InDaysFormat"), days.Value),
    };

    /// <summary>
    /// The ApprovedMinutes &gt; 0 guard rules out division by zero, and a missing UsedMinutes gives
    /// 0. For example, 450 used of 600 approved minutes gives 75.
    /// </summary>
    private static int Percent(DeadlineAlert alert) => alert is { ApprovedMinutes: > 0, UsedMinutes: { } used }
        ? (int)Math.Round(100d * used / alert.ApprovedMinutes.Value)
        : 0;

    /// <summary>Renders every open case's deadline radar, once, for the home page and the Case page.</summary>
    /// <remarks>
    /// The reviews of every open case, and the work-time bookings of every open case with an
    /// approved quota, are gathered here up front, so the radar itself then does no I/O at all.
    /// </remarks>
    public static async Task<IReadOnlyList<DeadlineAlert>> EvaluateAsync(
        IDataStore store, IEnumerable<Case> cases, DateOnly today)
    {
        // Only active and paused cases count. The list is materialised so the cases are enumerated
        // once.
        var open = cases.Where(c => c.Status is CaseStatus.Active or CaseStatus.Paused).ToList();

        var reviews = new List<HelpPlanReview>();
        var work = new Dictionary<Guid, IReadOnlyList<WorkTimeEntry>>();
        foreach (var c in open)
        {
            reviews.AddRange(await store.GetReviewsForCaseAsync(c.Id));
            // Bookings are loaded only for cases with a positive quota. Cases without a quota have
            // no entry in the work dictionary.
            if (c.ApprovedMinutes is > 0)
                work[c.Id] = await store.GetWorkTimeForCaseAsync(c.Id);
        }

        return DeadlineRadar.Evaluate(open, reviews, work, today);
    }
}
