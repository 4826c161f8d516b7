using System.Globalization;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Sharing;

/// <summary>
/// Renders recurring availability windows for display. Formatting is kept off
/// the domain object: how a window reads depends on the culture.
/// </summary>
public static class AvailabilityFormatter
{
    /// <summary>
    /// Monday first.
    /// </summary>
    private static readonly DayOfWeek[] WeekOrder =
    [
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,
        DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday,
    ];

    public static IReadOnlyList<string> Describe(IEnumerable<AvailabilitySlot>? slots)
        => Describe(slots, CultureInfo.CurrentUICulture);

    /// <summary>
    /// Groups the recurring windows by time range, e.g. "Mo, Mi 09:00–12:00".
    /// </summary>
    public static IReadOnlyList<string> Describe(
        IEnumerable<AvailabilitySlot>? slots, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(culture);

        if (slots is null)
        {
            return [];
        }

        // Slots with the same day and time range are merged by Distinct before grouping.
        var valid = slots
            .Where(slot => slot is not null && slot.IsValid)
            .Select(slot => (Index: Array.IndexOf(WeekOrder, slot.Day), slot.From, slot.To))
            .Where(slot => slot.Index >= 0)
            .Distinct()
            .OrderBy(slot => slot.From)
            .ThenBy(slot => slot.To)
            .ThenBy(slot => slot.Index)
            .ToList();

        if (valid.Count == 0)
        {
            return [];
        }

        // Same range on several days collapses into one line; three or more
        // consecutive days become a range rather than an enumeration.
        var lines = new List<(int Sort, TimeOnly From, string Text)>();
        foreach (var group in valid.GroupBy(slot => (slot.From, slot.To)))
        {
            var indices = group.Select(slot => slot.Index).Distinct().OrderBy(index => index).ToList();

            var segments = new List<string>();
            var runStart = indices[0];
            var runEnd = indices[0];

            // Running to Count, one past the last index, with int.MinValue as the next value
            // flushes the final run. int.MinValue can never equal runEnd + 1.
            for (var i = 1; i <= indices.Count; i++)
            {
                var next = i < indices.Count ? indices[i] : int.MinValue;
                if (next == runEnd + 1)
                {
                    runEnd = next;
                    continue;
                }

                // Example: indices 0,1,2,4 produce "Mo–Mi, Fr", and 0,1 produce "Mo, Di", because
                // two days are listed rather than shown as a range.
                segments.Add(runStart == runEnd
                    ? DayName(runStart, culture)
                    : runStart + 1 == runEnd
                        ? $"{DayName(runStart, culture)}, {DayName(runEnd, culture)}"
                        : $"{DayName(runStart, culture)}–{DayName(runEnd, culture)}");

                if (next == int.MinValue)
                {
                    break;
                }

                runStart = next;
                runEnd = next;
            }

            var range = $"{Time(group.Key.From, culture)}–{Time(group.Key.To, culture)}";
            // Lines are ordered by their earliest weekday, and then by start time.
            lines.Add((indices[0], group.Key.From, $"{string.Join(", ", segments)} {range}"));
        }

        return lines.OrderBy(line => line.Sort).ThenBy(line => line.From).Select(line => line.Text).ToList();
    }

    /// <summary>
    /// One line for cramped surfaces; the lines are separated by middle dots.
    /// </summary>
    public static string ToSingleLine(IEnumerable<AvailabilitySlot>? slots)
        => string.Join(" · ", Describe(slots));

    /// <summary>
    /// WeekOrder maps the Monday-first index back to DayOfWeek, which is Sunday-first and matches
    /// AbbreviatedDayNames.
    /// </summary>
    private static string DayName(int index, CultureInfo culture)
        => culture.DateTimeFormat.AbbreviatedDayNames[(int)WeekOrder[index]];

    private static string Time(TimeOnly value, CultureInfo culture)
        => value.ToString(culture.DateTimeFormat.ShortTimePattern, culture);
}
