using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Scheduling;

/// <summary>The result of combining external commitments and calendars.</summary>
/// <param name="Busy">Busy periods for the scheduling solver.</param>
/// <param name="Unknown">
/// Periods in which coverage is unknown — a participant whose calendar has no covered
/// range or whose synchronisation is still pending. The solver only sees busy periods,
/// so the dialog has to communicate these as a separate notice; this prevents "no data
/// yet" from being displayed as "free".
/// </param>
/// <param name="PendingPersons">Participants whose synchronisation is still outstanding;
/// their unknown period commonly shrinks as chunks are retrieved.</param>
public sealed record AvailabilityResult(
    IReadOnlyList<BusyWindow> Busy, IReadOnlyList<BusyWindow> Unknown, IReadOnlySet<Guid> PendingPersons);

/// <summary>
/// Collects busy periods for a scheduling dialog: the practitioner's own appointments
/// under a synthetic identity, plus the blocking commitments of the participants.
/// People without entries are simply missing from the board.
/// </summary>
public static class AvailabilityBoard
{
    /// <summary>Synthetic identity that occupies the practitioner's own timetable.</summary>
    public static readonly Guid Practitioner = new("00000000-0000-0000-0000-0000000000f0");

    /// <summary>Busy periods of the practitioner and participants; commitments already
    /// carry their own identity. Cancelled appointments and non-blocking commitments are skipped.</summary>
    public static IReadOnlyList<BusyWindow> Build(
        IEnumerable<Appointment> ownAppointments, IEnumerable<ExternalCommitment> commitments,
        IReadOnlyCollection<Guid> participants, DateOnly from, DateOnly until)
    {
        ArgumentNullException.ThrowIfNull(participants);
        var busy = new List<BusyWindow>();
        var start = from.ToDateTime(TimeOnly.MinValue);
        // The end is exclusive midnight after the last day, so the whole final day is included.
        var end = until.AddDays(1).ToDateTime(TimeOnly.MinValue);

        foreach (var appointment in ownAppointments ?? [])
        {
            if (appointment.State == AppointmentState.Cancelled) continue;
            var s = appointment.PlannedStartLocal;
            var e = appointment.PlannedEndLocal;
            // Only entries overlapping the window count; they are kept unclipped, so a window may
            // extend past the edges.
            if (e <= start || s >= end) continue;
            busy.Add(new BusyWindow(Practitioner, s, e));
        }

        foreach (var commitment in commitments ?? [])
        {
            // Commitments of non-participants are skipped even when blocking, so outsiders never
            // constrain the proposal.
            if (!commitment.BlocksScheduling || !participants.Contains(commitment.PersonId)) continue;
            var s = commitment.StartLocal;
            var e = commitment.EndLocal;
            if (e <= start || s >= end) continue;
            busy.Add(new BusyWindow(commitment.PersonId, s, e));
        }

        return busy;
    }

    /// <summary>
    /// Like the other overload, plus coverage: a participant with a calendar whose
    /// synchronisation is pending or that has no covered range is reported as unknown
    /// over the entire window; for a partially covered range the uncovered edges are
    /// reported as unknown.
    /// </summary>
    public static AvailabilityResult Build(
        IEnumerable<Appointment> ownAppointments, IEnumerable<PersonCalendar> calendars,
        IEnumerable<ExternalCommitment> commitments, IReadOnlyCollection<Guid> participants,
        DateOnly from, DateOnly until)
    {
        ArgumentNullException.ThrowIfNull(participants);
        // Calendars are restricted to participants before coverage is resolved, so others cannot
        // affect pending or covered state.
        var wantedCalendars = (calendars ?? [])
            .Where(calendar => participants.Contains(calendar.PersonId)).ToList();
        var coverage = CalendarCoverage.Resolve(wantedCalendars, commitments);
        // Only commitments coverage considers usable reach the busy list; the rest is reported
        // through unknown periods.
        var busy = Build(ownAppointments, coverage.Usable, participants, from, until);

        var windowStart = from.ToDateTime(TimeOnly.MinValue);
        var windowEnd = until.AddDays(1).ToDateTime(TimeOnly.MinValue);
        var unknown = new List<BusyWindow>();
        // Distinct avoids duplicate unknown periods when one person has several calendars.
        foreach (var person in wantedCalendars.Select(calendar => calendar.PersonId).Distinct())
        {
            // Pending takes precedence over any covered range, so a partly synced person counts as
            // unknown over the whole window.
            if (coverage.PendingPersons.Contains(person)
                || !coverage.CoveredRange.TryGetValue(person, out var covered))
            {
                unknown.Add(new BusyWindow(person, windowStart, windowEnd));
                continue;
            }
            // Covered ranges are inclusive of their last day, converted to an exclusive end like
            // the window.
            var coveredStart = covered.From.ToDateTime(TimeOnly.MinValue);
            var coveredEnd = covered.Until.AddDays(1).ToDateTime(TimeOnly.MinValue);
            // Only the uncovered edges are added: covering days 3–5 of a 1–7 window gives unknown
            // days 1–2 and 6–7.
            if (coveredStart > windowStart)
                unknown.Add(new BusyWindow(person, windowStart, coveredStart));
            if (coveredEnd < windowEnd)
                unknown.Add(new BusyWindow(person, coveredEnd, windowEnd));
        }

        return new AvailabilityResult(busy, unknown, coverage.PendingPersons);
    }

    /// <summary>Participants with the practitioner inserted first — the canonical participant
    /// set of a scheduling request.</summary>
    public static IReadOnlyList<Guid> ParticipantsWithPractitioner(IEnumerable<Guid> persons)
    {
        // The practitioner is always first; empty ids and duplicates are dropped while the
        // caller's order is kept.
        var list = new List<Guid> { Practitioner };
        foreach (var id in persons ?? [])
            if (id != Guid.Empty && id != Practitioner && !list.Contains(id)) list.Add(id);
        return list;
    }
}
