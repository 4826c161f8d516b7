namespace GalneRen.Scheduling;

using System;
using System.Collections.Generic;

/// <summary>
/// A single event from an iCalendar (.ics) file, reduced to what explicit
/// client commitments need.
/// </summary>
public sealed record IcsEvent(
    string Uid,
    string Summary,
    DateTime Start,
    DateTime End,
    bool IsAllDay) {

    /// <summary>
    /// Whether the event has a usable time span and would actually conflict
    /// with other appointments. Zero-length events from some exporters are
    /// ignored rather than treated as commitments.
    /// </summary>
    public bool IsValid => End > Start;
}

/// <summary>
/// The span a .ics file was asked to cover. The importer asks for a bounded
/// window around today, not "every occurrence that has ever existed", so a
/// decades-old recurring event does not drag the whole series into the scan.
/// </summary>
public sealed record IcsImportWindow(DateOnly From, DateOnly Until) {
    /// <summary>
    /// A window starting a little before today and running far enough ahead
    /// to cover a year (or more, bounded at the caller's discretion) of
    /// commitments. Most client appointments are well inside this.
    /// </summary>
    public static IcsImportWindow Around(DateOnly today, int daysBack = 30, int daysAhead = 400) {
        // daysBack is subtracted, so callers pass both counts as positive numbers. With the
        // defaults, From is 30 days before today and Until is 400 days after it, so the two ends
        // lie 430 days apart. DateOnly.AddDays throws ArgumentOutOfRangeException when either
        // result would fall outside the range DateOnly can represent.
        return new IcsImportWindow(today.AddDays(-daysBack), today.AddDays(daysAhead));
    }
}

/// <summary>
/// The result of reading a .ics file. It carries enough to make a decision
/// about whether the part that was read can be trusted, because "no events
/// found" and "file could not be parsed" must not look the same.
/// </summary>
public sealed record IcsReadResult(
    IReadOnlyList<IcsEvent> Events,
    bool IsCalendar,
    bool IsIntact,
    bool IsTooLarge,
    bool UsesUnsupportedRules,
    DateOnly? CoveredFrom,
    DateOnly? CoveredUntil) {
    /// <summary>
    /// True only when there is a real calendar file whose contents were
    /// fully and reliably read. Anything weaker means the caller must not
    /// clear a protection date based on this result.
    /// </summary>
    public bool IsUsable => IsCalendar && IsIntact && !IsTooLarge && !UsesUnsupportedRules;
}
