using System.Globalization;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// A concrete reporting period — one calendar month, one calendar year, or <c>total</c>
/// (everything) — over which entries are aggregated.
/// </summary>
/// <remarks>
/// <para>
/// <b>The reporting-period grid.</b> The selectable months are
/// <c>[Year-<i>m</i>-01, last day of Year-<i>m</i>]</c> for <i>m</i> = 1..12, the selectable
/// years are <c>[Year-01-01, Year-12-31]</c>, and <c>total</c> is
/// <c>[DateOnly.MinValue, DateOnly.MaxValue]</c>.
/// </para>
/// <para>
/// Key form: <c>"yyyy-MM"</c> for a month, <c>"yyyy"</c> for a year, <c>"total"</c> for
/// total.
/// </para>
/// </remarks>
public readonly record struct ReportPeriod
{
    public ReportPeriod(ReportPeriodKind Kind, DateOnly Start, DateOnly End)
    {
        this.Kind = Kind;
        this.Start = Start;
        this.End = End;
    }

    public void Deconstruct(out ReportPeriodKind Kind, out DateOnly Start, out DateOnly End)
    {
        Kind = this.Kind;
        Start = this.Start;
        End = this.End;
    }

    /// <summary>
    /// The calendar month <paramref name="year"/>-<paramref name="month"/>
    /// (<c>month</c> is 1–12), first day through last day inclusively.
    /// </summary>
    public static ReportPeriod Month(int year, int month)
    {
        // This throws ArgumentOutOfRangeException when month is outside 1 to 12 or year is outside
        // 1 to 9999.
        var start = new DateOnly(year, month, 1);
        return new ReportPeriod(
            ReportPeriodKind.Month,
            start,
            start.AddMonths(1).AddDays(-1));
    }

    /// <summary>The calendar month containing <paramref name="anyDay"/>.</summary>
    public static ReportPeriod Month(DateOnly anyDay) =>
        Month(anyDay.Year, anyDay.Month);

    /// <summary>The calendar year <paramref name="year"/>, January 1 through December 31.</summary>
    public static ReportPeriod Year(int year) =>
        new(
            ReportPeriodKind.Year,
            new DateOnly(year, 1, 1),
            new DateOnly(year, 12, 31));

    /// <summary>
    /// The period of <paramref name="kind"/> containing <paramref name="start"/>'s calendar
    /// month or year; <c>total</c> ignores <paramref name="start"/> and returns
    /// <see cref="Total"/>.
    /// </summary>
    public static ReportPeriod Of(ReportPeriodKind kind, DateOnly start) =>
        kind switch
        {
            ReportPeriodKind.Month => Month(start),
            ReportPeriodKind.Year => Year(start.Year),
            _ => Total,
        };

    /// <summary>
    /// The <c>total</c> period covering every date.
    /// </summary>
    public static ReportPeriod Total { get; } =
        new(ReportPeriodKind.Total, DateOnly.MinValue, DateOnly.MaxValue);

    /// <summary>
    /// Because the members are init, a with-expression can produce a Kind that disagrees with Start
    /// and End. Key and Months read only Kind and Start.
    /// </summary>
    public ReportPeriodKind Kind { get; init; }

    /// <summary>The period's first day, inclusive.</summary>
    public DateOnly Start { get; init; }

    /// <summary>The period's last day, inclusive.</summary>
    public DateOnly End { get; init; }

    /// <summary>Whether this is <see cref="Total"/>, the only unbounded grid cell.</summary>
    public bool IsTotal => Kind == ReportPeriodKind.Total;

    /// <summary>
    /// Whether <paramref name="date"/> falls inside this period (both bounds inclusive).
    /// </summary>
    public bool Contains(DateOnly date) => date >= Start && date <= End;

    /// <summary>
    /// The number of calendar days this period spans, or <c>0</c> for
    /// <see cref="Total"/> (whose extent has no natural length).
    /// </summary>
    public int DayCount => IsTotal
        ? 0
        : End.DayNumber - Start.DayNumber + 1;

    /// <summary>
    /// The stable, lexically sortable key for this period (see the type doc).
    /// </summary>
    public string Key => Kind switch
    {
        ReportPeriodKind.Month => Start.ToString("yyyy-MM", CultureInfo.InvariantCulture),
        ReportPeriodKind.Year => Start.ToString("yyyy", CultureInfo.InvariantCulture),
        _ => "total",
    };

    /// <summary>
    /// A culture-aware display label: the month name and year for a month, the year for a
    /// year, and the empty string for <see cref="Total"/>.
    /// </summary>
    public string Label(CultureInfo culture) => Kind switch
    {
        ReportPeriodKind.Month => Start.ToString("MMMM yyyy", culture),
        ReportPeriodKind.Year => Start.ToString("yyyy", culture),
        _ => string.Empty,
    };

    /// <summary>
    /// Parses a key (see the type doc), returning
    /// <paramref name="period"/> = <see cref="Total"/> for the literal <c>"total"</c>
    /// (input is case-insensitive) and <see langword="false"/> for any unrecognized shape.
    /// </summary>
    public static bool TryParseKey(string? key, out ReportPeriod period)
    {
        // The out value is Total even on failure, so callers must check the return value rather
        // than the period.
        period = Total;

        if (string.IsNullOrWhiteSpace(key))
        {
            return false;
        }

        if (string.Equals(key, "total", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // "yyyy" (years 1900 through 2200 only).
        if (key.Length == 4
            && int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var year)
            && year is >= 1900 and <= 2200)
        {
            period = Year(year);
            return true;
        }

        // "yyyy-MM".
        if (key.Length == 7
            && key[4] == '-'
            && int.TryParse(key.AsSpan(0, 4), NumberStyles.None, CultureInfo.InvariantCulture, out var monthYear)
            && int.TryParse(key.AsSpan(5, 2), NumberStyles.None, CultureInfo.InvariantCulture, out var month)
            && monthYear is >= 1900 and <= 2200
            && month is >= 1 and <= 12)
        {
            period = Month(monthYear, month);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The period <i>itself</i> for <see cref="ReportPeriodKind.Month"/>, the
    /// twelve months <i>of</i> the year for <see cref="ReportPeriodKind.Year"/>, and
    /// <b>nothing</b> for <see cref="ReportPeriodKind.Total"/>.
    /// </summary>
    public IEnumerable<ReportPeriod> Months()
    {
        // A month yields only itself, which lets callers iterate months the same way for both
        // kinds.
        if (Kind == ReportPeriodKind.Month)
        {
            yield return this;
            yield break;
        }

        // Total yields an empty sequence rather than every month, so per-month breakdowns of total
        // produce nothing.
        if (Kind != ReportPeriodKind.Year)
        {
            yield break;
        }

        for (var month = 1; month <= 12; month++)
        {
            yield return Month(Start.Year, month);
        }
    }
}
