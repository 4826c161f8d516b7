/*
 * Computes, without any I/O, which birthdays of persons in cases are shown and reminded about. All
 * applies the filters and sorting. Upcoming, ByMonth and Reminders each build on All, so its rules
 * hold for every result: birth date not after today, no death date, person active, case Active or
 * Paused. Reminders narrows the list to a day window, merges same-day birthdays into one reminder
 * per date, and keeps only those whose fire time is still ahead.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Geburtstage eines Kalendermonats (1–12), sortiert nach Tag und Name.
/// </summary>
public sealed record BirthdayMonth(int Month, IReadOnlyList<BirthdayEntry> Entries);

/// <summary>
/// Eine anstehende Geburtstags-Erinnerung (extern auswertbarer Plandatensatz).
/// </summary>
/// <param name="FireAtLocal">Lokaler Feuertag = Tag des Geburtstages, um <see cref="BirthdayPlanner.DefaultReminderTime"/>.</param>
public sealed record BirthdayReminder(string Id, DateTime FireAtLocal, IReadOnlyList<BirthdayEntry> Entries);

/// <summary>
/// Reine Planung der Geburtstage lebender, aktiver Personen in laufenden Cases.
/// </summary>
public static class BirthdayPlanner
{
    /// <summary>
    /// Default window in days for Reminders when the caller passes none.
    /// </summary>
    public const int DefaultReminderDays = 30;

    /// <summary>
    /// Default local time of day, 08:00, at which a reminder fires on the birthday itself.
    /// </summary>
    public static readonly TimeOnly DefaultReminderTime = new(8, 0);

    /// <summary>Geburtstag im angegebenen Jahr; der 29. Februar fällt in Nicht-Schaltjahren auf den 28. Februar.</summary>
    public static DateOnly OccurrenceIn(DateOnly birthDate, int year) =>
        birthDate.Month == 2 && birthDate.Day == 29 && !DateTime.IsLeapYear(year)
            ? new DateOnly(year, 2, 28)
            : new DateOnly(year, birthDate.Month, birthDate.Day);

    /// <summary>Nächster Geburtstag ab (einschließlich) <paramref name="from"/>.</summary>
    public static DateOnly NextOccurrence(DateOnly birthDate, DateOnly from)
    {
        // If this year's date has already passed, the next year's date is used. Example: birth
        // 1990-03-10, from 2024-05-01 gives 2024-03-10, which is earlier than from, so the result
        // is 2025-03-10. A birthday on from itself counts as next.
        var thisYear = OccurrenceIn(birthDate, from.Year);
        return thisYear >= from ? thisYear : OccurrenceIn(birthDate, from.Year + 1);
    }

    public static string NameOf(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);
        // A non-blank DisplayName wins. Otherwise given and family name are joined with a space,
        // and blank parts are skipped. If every part is blank, the result is an empty string.
        if (!string.IsNullOrWhiteSpace(person.DisplayName))
        {
            return person.DisplayName.Trim();
        }

        return string.Join(' ', new[] { person.GivenName, person.FamilyName }
            .Where(part => !string.IsNullOrWhiteSpace(part))
            .Select(part => part.Trim()));
    }

    public static IReadOnlyList<BirthdayEntry> All(
        IEnumerable<Person> persons,
        IReadOnlyDictionary<Guid, Case> cases,
        DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(persons);
        ArgumentNullException.ThrowIfNull(cases);

        var entries = new List<BirthdayEntry>();
        foreach (var person in persons)
        {
            // Persons without a birth date, or with one after today, get no entry.
            if (person.BirthDate is not { } birthDate || birthDate > today)
            {
                continue;
            }

            if (person.DeathDate.HasValue || !person.IsActive)
            {
                continue;
            }

            // Persons whose case is missing from the dictionary are skipped the same way as those
            // whose case has another status.
            if (!cases.TryGetValue(person.CaseId, out var @case)
                || @case.Status is not (CaseStatus.Active or CaseStatus.Paused))
            {
                continue;
            }

            var next = NextOccurrence(birthDate, today);
            // The last value is the age reached on the next birthday. Example: born 2000-06-15
            // with today 2024-06-20 gives next 2025-06-15 and age 25.
            entries.Add(new BirthdayEntry(
                person.Id,
                @case.Id,
                NameOf(person),
                @case.Alias,
                birthDate,
                next,
                next.Year - birthDate.Year));
        }

        // Sorted by next date, then by name, case-insensitive in the current culture. Callers rely
        // on this order.
        return entries
            .OrderBy(e => e.NextDate)
            .ThenBy(e => e.PersonName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The window test uses BirthdayEntry.DaysUntil and is inclusive of days.
    /// </summary>
    public static IReadOnlyList<BirthdayEntry> Upcoming(
        IEnumerable<Person> persons,
        IReadOnlyDictionary<Guid, Case> cases,
        DateOnly today,
        int days) =>
        All(persons, cases, today)
            .Where(e => e.DaysUntil(today) <= days)
            .ToList();

    /// <summary>Monate ab dem aktuellen Monat, nur solche mit Geburtstagen.</summary>
    public static IReadOnlyList<BirthdayMonth> ByMonth(
        IEnumerable<Person> persons,
        IReadOnlyDictionary<Guid, Case> cases,
        DateOnly today)
    {
        var all = All(persons, cases, today);
        // Months rotate to start at the current month. Example: in November, offsets 0..11 give
        // 11, 12, 1, …, 10. Entries are grouped by birth month and sorted by day of birth, not by
        // next date. A 29 February birthday therefore stays in February.
        return Enumerable.Range(0, 12)
            .Select(offset => (today.Month - 1 + offset) % 12 + 1)
            .Select(month => new BirthdayMonth(
                month,
                all.Where(e => e.BirthDate.Month == month)
                    .OrderBy(e => e.BirthDate.Day)
                    .ThenBy(e => e.PersonName, StringComparer.CurrentCultureIgnoreCase)
                    .ToList()))
            .Where(m => m.Entries.Count > 0)
            .ToList();
    }

    /// <summary>
    /// The id depends only on the date, for example "bday-20250615". All birthdays on one day share
    /// one id.
    /// </summary>
    public static string ReminderId(DateOnly date) => $"bday-{date:yyyyMMdd}";

    /// <summary>Eine Erinnerung je Geburtstagstag, nur solche, die noch in der Zukunft feuern.</summary>
    public static IReadOnlyList<BirthdayReminder> Reminders(
        IEnumerable<Person> persons,
        IReadOnlyDictionary<Guid, Case> cases,
        DateTime nowLocal,
        int days = DefaultReminderDays,
        TimeOnly? at = null)
    {
        var time = at ?? DefaultReminderTime;
        var today = DateOnly.FromDateTime(nowLocal);

        // A birthday that falls today is dropped once the fire time has passed. Example: at 09:30
        // with the default 08:00, today's group is not returned.
        return Upcoming(persons, cases, today, days)
            .GroupBy(e => e.NextDate)
            .Select(g => new BirthdayReminder(ReminderId(g.Key), g.Key.ToDateTime(time), g.ToList()))
            .Where(r => r.FireAtLocal > nowLocal)
            .OrderBy(r => r.FireAtLocal)
            .ToList();
    }
}
