using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Scheduling;

/// <summary>
/// Ausgangsstand für die Planung: welche Zusagen zählen und für welche Personen ein Kalender
/// aussteht.
/// </summary>
/// <param name="Usable">
/// Planbare Zusagen: Einträge ohne Kalenderverweis, Einträge aus vollständig importierten Kalendern
/// und für ausstehende Kalender der jüngste frühere Importstand.
/// </param>
/// <param name="PendingPersons">
/// PersonIds, deren hinterlegte Kalender nicht vollständig vorliegen. Für sie ist
/// <i>verfügbar ohne Kalenderprüfung</i> nicht belegbar, denn ein ungelesener Kalender kann Termine
/// bergen, die <c>Usable</c> nicht kennt.
/// </param>
/// <param name="CoveredRange">
/// Zeitraum je Person, in dem alle vollständig importierten Kalender gelesen wurden.
/// Steht nur einer ihrer Kalender aus, erscheint der Eintrag trotzdem, und
/// <c>PendingPersons</c> trägt die Person dennoch.
/// </param>
public sealed record CoverageState(
    IReadOnlyList<ExternalCommitment> Usable,
    IReadOnlySet<Guid> PendingPersons,
    IReadOnlyDictionary<Guid, (DateOnly From, DateOnly Until)> CoveredRange);

/// <summary>
/// Entscheidet, welche Zusagen für die automatische Verfügbarkeit eines Falls zählen — ohne den
/// bereits eingelesenen Zeitraum zu verlieren.
/// </summary>
public static class CalendarCoverage
{
    /// <summary>
    /// Setzt die eingelesenen Kalender und die vorhandenen Zusagen ohne Herkunftsverweis zum
    /// Ausgangsstand für eine Prüfung zusammen.
    /// </summary>
    public static CoverageState Resolve(
        IEnumerable<PersonCalendar> calendars,
        IEnumerable<ExternalCommitment> commitments)
    {
        // Null inputs count as empty, so a missing list yields an empty state instead of an
        // exception.
        var existing = (commitments ?? Enumerable.Empty<ExternalCommitment>()).ToList();
        var items = (calendars ?? Enumerable.Empty<PersonCalendar>()).ToList();
        // Entries without a calendar reference are always usable; they come from no import that
        // could be incomplete.
        var usable = new List<ExternalCommitment>(existing.Where(entry => entry.CalendarId is null));
        var pending = new HashSet<Guid>();
        var covered = new Dictionary<Guid, (DateOnly From, DateOnly Until)>();

        foreach (var calendar in items)
        {
            // Entries of one calendar may span several imports; only the current ImportId proves
            // completeness.
            var linked = existing.Where(entry => entry.CalendarId == calendar.Id).ToList();
            var fromStore = linked.Where(entry => entry.ImportId == calendar.ImportId).ToList();

            // A calendar is complete only when it has been imported and the stored entries of its
            // current import match EventCount exactly; a partially saved import fails this check.
            if (calendar.ImportId != Guid.Empty && fromStore.Count == calendar.EventCount)
            {
                usable.AddRange(fromStore);
                // Only complete calendars narrow the covered range, so a person with a pending
                // calendar may still appear in CoveredRange.
                Narrow(covered, calendar);
                continue;
            }

            // Ausstehender Kalender: der jüngste frühere Importstand bleibt planbar.
            pending.Add(calendar.PersonId);
            // Newest earlier import wins by highest revision, ties broken by the latest UpdatedAt;
            // entries of the current, incomplete import are never used.
            var newest = linked
                .Where(entry => entry.ImportId != calendar.ImportId)
                .GroupBy(entry => entry.ImportId)
                .OrderByDescending(group => group.Max(entry => entry.ImportRevision))
                .ThenByDescending(group => group.Max(entry => entry.UpdatedAt))
                .FirstOrDefault();
            // With no earlier import the calendar contributes nothing, yet the person stays
            // pending.
            if (newest is not null)
            {
                usable.AddRange(newest);
            }
        }

        return new CoverageState(usable, pending, covered);
    }

    // Verengt den gelesenen Zeitraum einer Person auf die Schnittmenge ihrer vollständig gelesenen
    // Kalender; ein Kalender ohne Zeitraum bleibt außen vor.
    private static void Narrow(
        Dictionary<Guid, (DateOnly From, DateOnly Until)> covered,
        PersonCalendar calendar)
    {
        if (calendar.CoveredFrom is not DateOnly start || calendar.CoveredUntil is not DateOnly until)
        {
            return;
        }

        // Intersection: ranges 1–20 and 5–30 give 5–20. Disjoint ranges can leave From after
        // Until.
        covered[calendar.PersonId] = covered.TryGetValue(calendar.PersonId, out var earlier)
            ? (start > earlier.From ? start : earlier.From, until < earlier.Until ? until : earlier.Until)
            : (start, until);
    }
}
