/*
 * Tests the scheduling library. RecurrencePlanner expands, validates and identifies recurring
 * dates. SlotFinder proposes meeting slots for a day window from busy and unclear windows per
 * participant. IcsReadResult decides whether an imported calendar read is usable.
 */
using GalneRen.Scheduling;

namespace GalneRen.Tests.Scheduling;

public class RecurrenceTests
{
    private static readonly DateOnly Monday = new(2026, 3, 2);

    [Fact]
    public void Weekly_series_every_second_week_takes_only_the_chosen_weekdays()
    {
        // The mask ORs one bit per chosen weekday. With interval 2 and a count of 4, the dates are
        // offsets 0, 3, 14 and 17 from the start Monday.
        var mask = RecurrencePlanner.WeekdayBit(DayOfWeek.Monday) | RecurrencePlanner.WeekdayBit(DayOfWeek.Thursday);
        var dates = RecurrencePlanner.Expand(new RecurrenceRule(RecurrenceFrequency.Weekly, 2, mask, Monday, null, 4));

        Assert.Equal(new[] { Monday, Monday.AddDays(3), Monday.AddDays(14), Monday.AddDays(17) }, dates);
    }

    [Fact]
    public void Monthly_series_skips_months_without_the_start_day()
    {
        // Monthly with a zero mask repeats the start day. Starting on a 31st, months without a
        // 31st are left out rather than moved, so only the first, third and fifth month give a
        // date.
        var dates = RecurrencePlanner.Expand(new RecurrenceRule(
            RecurrenceFrequency.Monthly, 1, 0, new DateOnly(2026, 1, 31), new DateOnly(2026, 5, 31), null));

        Assert.Equal(new[] { new DateOnly(2026, 1, 31), new DateOnly(2026, 3, 31), new DateOnly(2026, 5, 31) }, dates);
    }

    [Fact]
    public void Invalid_rules_are_named_and_refused()
    {
        Assert.Equal(RecurrenceProblemCodes.EndMissing,
            RecurrencePlanner.Validate(new RecurrenceRule(RecurrenceFrequency.Daily, 1, 0, Monday, null, null)));
        Assert.Equal(RecurrenceProblemCodes.EndAmbiguous,
            RecurrencePlanner.Validate(new RecurrenceRule(RecurrenceFrequency.Daily, 1, 0, Monday, Monday, 3)));
        Assert.Equal(RecurrenceProblemCodes.EndBeforeStart,
            RecurrencePlanner.Validate(new RecurrenceRule(RecurrenceFrequency.Daily, 1, 0, Monday, Monday.AddDays(-1), null)));
        Assert.Equal(RecurrenceProblemCodes.IntervalInvalid,
            RecurrencePlanner.Validate(new RecurrenceRule(RecurrenceFrequency.Daily, 2, 0, Monday, null, 3)));
        Assert.Equal(RecurrenceProblemCodes.WeekdaysInvalid,
            RecurrencePlanner.Validate(new RecurrenceRule(RecurrenceFrequency.Weekly, 1, 0, Monday, null, 3)));
        Assert.Equal(RecurrenceProblemCodes.HorizonExceeded,
            RecurrencePlanner.Validate(new RecurrenceRule(RecurrenceFrequency.Monthly, 1, 0, Monday, Monday.AddDays(RecurrencePlanner.MaxHorizonDays + 1), null)));
        Assert.Equal(RecurrenceProblemCodes.TooManyOccurrences,
            RecurrencePlanner.Validate(new RecurrenceRule(RecurrenceFrequency.Daily, 1, 0, Monday, Monday.AddDays(200), null)));
        Assert.Throws<ArgumentException>(() =>
            RecurrencePlanner.Expand(new RecurrenceRule(RecurrenceFrequency.Daily, 1, 0, Monday, null, 0)));
    }

    [Fact]
    public void Occurrence_ids_are_stable_per_series_and_date()
    {
        var series = Guid.NewGuid();
        // Equal series and date must give equal ids, and another date a different id.
        Assert.Equal(RecurrencePlanner.OccurrenceId(series, Monday), RecurrencePlanner.OccurrenceId(series, Monday));
        Assert.NotEqual(RecurrencePlanner.OccurrenceId(series, Monday), RecurrencePlanner.OccurrenceId(series, Monday.AddDays(1)));
    }
}

public class SlotFinderTests
{
    private static readonly DateOnly Monday = new(2026, 3, 2);
    private static readonly Guid Worker = Guid.NewGuid();
    private static readonly Guid Client = Guid.NewGuid();

    /// <summary>
    /// One day from 9:00 to 12:00, a 60-minute meeting for the worker and the client, with the
    /// buffer zero unless given.
    /// </summary>
    private static SchedulingRequest Request(int buffer = 0) => new(
        Monday, Monday, new TimeOnly(9, 0), new TimeOnly(12, 0), 60, new[] { Worker, Client }, BufferMinutes: buffer);

    [Fact]
    public void Free_slots_come_first_and_busy_ones_rank_behind_unclear_ones()
    {
        var busy = new[] { new BusyWindow(Worker, Monday.ToDateTime(new TimeOnly(9, 0)), Monday.ToDateTime(new TimeOnly(10, 0))) };
        var unknown = new[] { new BusyWindow(Client, Monday.ToDateTime(new TimeOnly(11, 30)), Monday.ToDateTime(new TimeOnly(12, 0))) };

        // The five asserted slots fit starts half an hour apart. 10:00 and 10:30 are free. 11:00
        // overlaps the client's unclear 11:30 window. 9:00 and 9:30 overlap the worker's busy
        // hour, so they sort last.
        var slots = SlotFinder.Find(Request(), busy, unknown);

        Assert.Equal(5, slots.Count);
        Assert.Equal(Monday.ToDateTime(new TimeOnly(10, 0)), slots[0].Start);
        Assert.True(slots[0].SuitsEveryone);
        Assert.Equal(new[] { Client }, slots[2].Unclear);
        Assert.Equal(new[] { Worker }, slots[^1].BusyFor);
        Assert.Equal(2, SlotFinder.PerfectOnly(slots).Count);
    }

    [Fact]
    public void Buffer_keeps_a_slot_away_from_an_adjacent_appointment()
    {
        var busy = new[] { new BusyWindow(Worker, Monday.ToDateTime(new TimeOnly(8, 0)), Monday.ToDateTime(new TimeOnly(9, 0))) };

        // The 8:00 appointment ends when the 9:00 slot begins, so the slot suits everyone without
        // a buffer, but a 15-minute buffer makes it busy for the worker.
        Assert.True(SlotFinder.Find(Request(), busy).First(s => s.Start.Hour == 9 && s.Start.Minute == 0).SuitsEveryone);
        Assert.Equal(new[] { Worker }, SlotFinder.Find(Request(buffer: 15), busy).First(s => s.Start.Hour == 9 && s.Start.Minute == 0).BusyFor);
    }

    [Fact]
    public void Empty_or_inverted_requests_give_no_proposals()
    {
        // Each request is empty or inverted, except the last, whose range covers only the
        // following Saturday and Sunday.
        Assert.Empty(SlotFinder.Find(Request() with { Participants = Array.Empty<Guid>() }, []));
        Assert.Empty(SlotFinder.Find(Request() with { Until = Monday.AddDays(-1) }, []));
        Assert.Empty(SlotFinder.Find(Request() with { DayEnd = new TimeOnly(8, 0) }, []));
        Assert.Empty(SlotFinder.Find(Request() with { From = Monday.AddDays(5), Until = Monday.AddDays(6) }, []));
    }
}

public class IcsReadResultTests
{
    [Fact]
    public void Only_a_complete_calendar_read_is_usable()
    {
        // Flipping any of the three tested flags makes the read unusable. An event whose end
        // equals its start is invalid.
        var ok = new IcsReadResult([], IsCalendar: true, IsIntact: true, IsTooLarge: false, UsesUnsupportedRules: false, null, null);
        Assert.True(ok.IsUsable);
        Assert.False((ok with { IsIntact = false }).IsUsable);
        Assert.False((ok with { UsesUnsupportedRules = true }).IsUsable);
        Assert.False((ok with { IsCalendar = false }).IsUsable);
        Assert.False(new IcsEvent("u", "s", new DateTime(2026, 1, 1, 9, 0, 0), new DateTime(2026, 1, 1, 9, 0, 0), false).IsValid);
    }
}
