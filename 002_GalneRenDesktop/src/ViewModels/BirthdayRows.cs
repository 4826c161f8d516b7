using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Baut die Fensterdaten. Read-only: Personen plus ihr aktueller Fall.
/// </summary>
public static class BirthdayRows
{
    /// <summary>Für "wer? wann? kommender Geburtstag" — der Fall daneben vermerkt.</summary>
    public static BirthdayRow Describe(BirthdayEntry entry, DateOnly today)
    {
        // Zero and one days get their own localized wording; every other count, including anything
        // larger, goes through the "in n days" format with the number substituted.
        var days = entry.DaysUntil(today);
        var when = days switch
        {
            0 => Localizer.T("Birthdays_Today"),
            1 => Localizer.T("Birthdays_Tomorrow"),
            _ => string.Format(Localizer.T("Birthdays_InDays"), days),
        };
        // Shows only day and month, e.g. 07.03. for March 7; the year is left out because the age
        // turning already carries it.
        var detail = $"{entry.NextDate:dd.MM.} · {string.Format(Localizer.T("Birthdays_TurnsAge"), entry.Age)} · {when}";
        return new BirthdayRow(entry.CaseId, entry.PersonName, entry.CaseAlias, detail,
            IsToday: days == 0);
    }

    /// <summary>Monatstitel nach kulturabhängiger Schreibweise des Monatsnamens.</summary>
    public static string MonthTitle(int month)
    {
        var culture = System.Globalization.CultureInfo.CurrentUICulture;
        // Month names are lowercase in some cultures, so title-casing keeps group headers uniform;
        // month must be 1 to 13.
        return culture.TextInfo.ToTitleCase(culture.DateTimeFormat.GetMonthName(month));
    }

    /// <summary>Lädt die Geburtstage der aktiven und zu prüfenden Fälle — read-only.</summary>
    public static async Task<IReadOnlyList<BirthdayEntry>> LoadAsync(IDataStore store, DateOnly today)
    {
        // Keying by Id throws on a duplicate case Id.
        var cases = (await store.GetCasesAsync(includeArchived: false)).Where(c => c.Status is CaseStatus.Active or CaseStatus.Paused)
            .ToDictionary(c => c.Id);
        var persons = await store.Persons.AllAsync();
        return BirthdayPlanner.All(persons, cases, today);
    }
}
