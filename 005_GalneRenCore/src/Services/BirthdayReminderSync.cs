/*
 * Loads cases and persons from the data store and turns the planner's reminders into notification
 * records with localized texts. ApplyAsync builds these records through BuildAsync only when the
 * feature is enabled and otherwise uses an empty list. Either way it hands the list, with the id
 * store and the scheduler's permission check, to ReminderBatch. LoadSourcesAsync is shared by
 * LoadAllAsync and BuildAsync. It indexes cases by id so the planner can look up each person's
 * case.
 */
using System.Globalization;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;

namespace GalneRen.Core.Services;

/// <summary>
/// Lokal übersetzte Texte der Geburtstags-Benachrichtigung.
/// </summary>
/// <param name="BodyManyFormat">Formatzeichenfolge mit der Anzahl der Geburtstage als {0}.</param>
public sealed record BirthdayNotificationTexts(string Title, string BodyOne, string BodyManyFormat);

/// <summary>
/// Lokale Geburtstags-Erinnerungen aus dem Store (ADR-0009): lädt Cases + Personen aus dem <see cref="IDataStore"/>
/// (/Cases 4.1; /Persons, D-38), erzeugt über <see cref="BirthdayPlanner"/> die Plandaten mit den Texten
/// (<see cref="BirthdayNotificationTexts"/>, lokal übersetzt) und synchronisiert sie auf den
/// Plattform-Scheduler.
/// </summary>
public static class BirthdayReminderSync
{
    public static async Task<IReadOnlyList<BirthdayEntry>> LoadAllAsync(
        IDataStore store,
        DateOnly today,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        var (persons, cases) = await LoadSourcesAsync(store, ct).ConfigureAwait(false);
        return BirthdayPlanner.All(persons, cases, today);
    }

    public static async Task<IReadOnlyList<LocalReminder>> BuildAsync(
        IDataStore store,
        DateTime nowLocal,
        bool showAlias,
        BirthdayNotificationTexts texts,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(texts);
        var (persons, cases) = await LoadSourcesAsync(store, ct).ConfigureAwait(false);

        // Uses the planner's default window and time of day.
        return BirthdayPlanner.Reminders(persons, cases, nowLocal)
            .Select(reminder =>
            {
                // BodyOne is used only for exactly one entry. Any other count goes through
                // BodyManyFormat with the count as {0}, formatted in the current culture.
                var body = reminder.Entries.Count == 1
                    ? texts.BodyOne
                    : string.Format(CultureInfo.CurrentCulture, texts.BodyManyFormat, reminder.Entries.Count);

                if (showAlias)
                {
                    // Non-blank aliases are deduplicated with ordinal, case-sensitive equality.
                    // They are appended only when at least one remains.
                    var aliases = reminder.Entries
                        .Select(e => e.CaseAlias)
                        .Where(a => !string.IsNullOrWhiteSpace(a))
                        .Distinct()
                        .ToList();
                    if (aliases.Count > 0)
                    {
                        body = body + " · " + string.Join(", ", aliases);
                    }
                }

                // FireAtLocal comes from DateOnly.ToDateTime and has Kind Unspecified. The
                // DateTimeOffset constructor therefore applies the machine's local offset.
                return new LocalReminder(reminder.Id, texts.Title, body, new DateTimeOffset(reminder.FireAtLocal));
            })
            .ToList();
    }

    /// <summary>
    /// Plant die Erinnerungen neu ein; ist die Funktion ausgeschaltet, werden alle bisherigen entfernt.
    /// </summary>
    public static async Task<IReadOnlyList<string>> ApplyAsync(
        INotificationScheduler scheduler,
        IReminderIdStore ids,
        IDataStore store,
        DateTime nowLocal,
        bool enabled,
        bool showAlias,
        BirthdayNotificationTexts texts,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(scheduler);
        // When disabled, store and texts are not used at all, and the empty list is passed on.
        IReadOnlyList<LocalReminder> reminders = enabled
            ? await BuildAsync(store, nowLocal, showAlias, texts, ct).ConfigureAwait(false)
            : Array.Empty<LocalReminder>();

        return await ReminderBatch.ApplyAsync(scheduler, ids, reminders, scheduler.EnsurePermissionAsync, ct)
            .ConfigureAwait(false);
    }

    private static async Task<(IReadOnlyList<Person> Persons, IReadOnlyDictionary<Guid, Case> Cases)> LoadSourcesAsync(
        IDataStore store,
        CancellationToken ct)
    {
        var caseList = await store.GetCasesAsync(false, ct).ConfigureAwait(false);
        // ToDictionary throws if two cases share an id.
        var cases = caseList.ToDictionary(c => c.Id);
        var persons = await store.Persons.AllAsync(ct).ConfigureAwait(false);
        return (persons, cases);
    }
}
