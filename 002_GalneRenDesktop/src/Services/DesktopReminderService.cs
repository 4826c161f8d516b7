/*
 * Builds the desktop's list of due appointment and birthday reminders and remembers which reminder
 * keys were already shown, so the same notice does not appear again after a restart.
 * CollectDueAsync reads settings, cases, appointments and persons from the store and filters them
 * against the shown keys. MarkShown stamps keys with the current UTC time and writes them to a
 * JSON file in the app data folder. Load and Save share the cached dictionary _shown, and every
 * access to it goes through _gate.
 */
using System.Text.Json;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Services;

/// <param name="Key">App-Schlüssel (<c>apt-…</c> / <c>birthday-…</c>).</param>
/// <param name="Text">Sichtbarer Text MIT dem Falltitel (wenn andere mitlesen dürfen).</param>
/// <param name="NeutralText">Neutrale Fassung OHNE Falltitel (Sperrschirm).</param>
/// <param name="CaseId">Nur für Desktop-Menü/Klick.</param>
public sealed record DesktopReminderItem(
    string Key, string Text, string NeutralText, Guid? CaseId, bool IsBirthday);

/// <summary>
/// Ermittelt, was jetzt dran ist — der Abgleich selbst kommt aus dem C#-Kern,
/// hier geht es um die Darstellungsseite — und merkt sich, <b>was</b>
/// schon gezeigt wurde.
///
/// Der Schutz ist kein Sicherheitsgewinn: wer den App-Ordner lesen kann, kann die
/// Termine nachlesen. Er verhindert den <i>doppelten</i> Hinweis zwischen zwei Starts.
/// </summary>
public sealed class DesktopReminderService(IDataStore store, IClock clock)
{
    private const string FileName = "reminders-shown.json";
    private readonly object _gate = new();
    /// <summary>
    /// Null until the first Load. After that it is the one live copy, and MarkShown changes it in
    /// place before saving.
    /// </summary>
    private Dictionary<string, DateTimeOffset>? _shown;

    /// <summary>Optionaler Pfad-Override — nur für Tests.</summary>
    public string? PathOverride { get; set; }

    /// <summary>
    /// Tests set PathOverride so they do not touch the real app data folder.
    /// </summary>
    private string FilePath => PathOverride ?? Path.Combine(DesktopHost.ResolveAppData(), FileName);

    /// <summary>Was gerade bekanntgemacht, aber noch nicht erledigt ist.</summary>
    public async Task<IReadOnlyList<DesktopReminderItem>> CollectDueAsync(CancellationToken ct = default)
    {
        // Local time, so both "today" and the birthday time-of-day check follow the user's clock
        // rather than UTC.
        var now = clock.Now.LocalDateTime;
        var today = DateOnly.FromDateTime(now);
        var settings = await store.GetSettingsAsync(ct);
        // Includes archived cases so an appointment whose case was archived still finds its alias.
        var cases = (await store.GetCasesAsync(includeArchived: true, ct)).ToDictionary(c => c.Id);
        // A snapshot copy, so a MarkShown running in parallel cannot change the set while the
        // planner reads it.
        var shown = ShownKeys();

        var items = new List<DesktopReminderItem>();
        // Loads appointments from today through tomorrow. The planner drops those not yet due, and
        // those whose key is already in shown.
        foreach (var plan in AppointmentReminderPlanner.Due(await store.GetAppointmentsInRangeAsync(today, today.AddDays(1), ct), now, shown))
        {
            // A missing case gives a null alias, and AppointmentText then leaves the alias out.
            var alias = cases.TryGetValue(plan.Appointment.CaseId, out var caseRow) ? caseRow.Alias : null;
            items.Add(new DesktopReminderItem(
                AppointmentReminderPlanner.ShownKey(plan),
                AppointmentText(plan, alias, details: true, settings.ShowCaseAliasInNotifications),
                AppointmentText(plan, alias, details: false, settings.ShowCaseAliasInNotifications),
                plan.Appointment.CaseId,
                IsBirthday: false));
        }

        // Einmal am Tag: der Dateischlüssel enthält das Datum.
        var birthdayKey = BirthdayPlanner.ReminderId(today);
        // All three conditions must hold: the setting is on, the default reminder time has passed
        // today, and today's key is not yet marked.
        if (settings.BirthdayRemindersEnabled
            && TimeOnly.FromDateTime(now) >= BirthdayPlanner.DefaultReminderTime
            && !shown.Contains(birthdayKey))
        {
            // Only active or paused cases count, so persons in closed or archived cases get no
            // birthday notice.
            var active = cases.Values.Where(c => c.Status is CaseStatus.Active or CaseStatus.Paused).ToDictionary(c => c.Id);
            var entries = BirthdayPlanner.Upcoming(await store.Persons.AllAsync(ct), active, today, 0);
            if (entries.Count > 0)
            {
                // Each birthday entry gets the same neutral text and the same key. Marking any one
                // of them marks the whole day.
                var neutral = entries.Count == 1 ? Localizer.T("Reminder_BirthdayNeutralOne")
                    : string.Format(Localizer.T("Reminder_BirthdayNeutralMany"), entries.Count);
                foreach (var entry in entries)
                {
                    items.Add(new DesktopReminderItem(
                        birthdayKey,
                        string.Format(Localizer.T("Reminder_Birthday"), entry.PersonName, entry.CaseAlias, entry.Age),
                        neutral,
                        entry.CaseId,
                        IsBirthday: true));
                }
            }
        }

        return items;
    }

    /// <summary>Die Zeilen, die für das aktuelle Anzeigeprofil angezeigt werden dürfen.</summary>
    public static IReadOnlyList<string> Lines(IReadOnlyList<DesktopReminderItem> items, bool details)
        => items.Select(i => details ? i.Text : i.NeutralText).Distinct().ToList();

    /// <summary>Erst nach <i>Erinnern</i>/<i>Anzeigen</i> gelten sie als gezeigt.</summary>
    public void MarkShown(IEnumerable<string> keys)
    {
        // Load hands back the cached dictionary itself, so the lock must cover the whole read,
        // modify and save.
        lock (_gate)
        {
            var shown = Load();
            var now = DateTimeOffset.UtcNow;
            foreach (var key in keys)
            {
                shown[key] = now;
            }

            // Drops entries stamped more than seven days ago, so the file does not grow without
            // bound. The list is copied with ToList before removal to avoid changing the
            // dictionary while enumerating it.
            foreach (var key in shown
                         .Where(kv => now - kv.Value > Retention)
                         .Select(kv => kv.Key)
                         .ToList())
            {
                shown.Remove(key);
            }

            // If Save fails, the in-memory cache still holds the marks, so this run will not
            // repeat them.
            Save(shown);
        }
    }

    /// <summary>
    /// Builds the full line with kind, alias and location, or the neutral line with start time
    /// only. The alias appears in the neutral line only when the setting allows it. For example,
    /// parts ["start text", "Alias"] become "start text · Alias".
    /// </summary>
    private static string AppointmentText(
        AppointmentReminderPlan plan, string? alias, bool details, bool showAlias)
    {
        var appointment = plan.Appointment;
        var parts = new List<string>();
        if (details)
        {
            parts.Add(string.Format(Localizer.T("Reminder_Appointment"),
                AppointmentReminderPlanner.StartText(plan), DomainLabels.Kind(appointment.Kind)));
            if (!string.IsNullOrWhiteSpace(alias))
            {
                parts.Add(alias);
            }

            if (!string.IsNullOrWhiteSpace(appointment.Location))
            {
                parts.Add(appointment.Location!);
            }
        }
        else
        {
            parts.Add(string.Format(Localizer.T("Reminder_AppointmentNeutral"),
                AppointmentReminderPlanner.StartText(plan)));
            if (showAlias && !string.IsNullOrWhiteSpace(alias))
            {
                parts.Add(alias);
            }
        }

        // Travel time is appended in both versions, because it carries no case details.
        if (plan.TravelMinutes > 0)
        {
            parts.Add(string.Format(Localizer.T("Reminder_Travel"), plan.TravelMinutes));
        }

        return string.Join(" · ", parts);
    }

    private HashSet<string> ShownKeys()
    {
        lock (_gate)
        {
            return new HashSet<string>(Load().Keys);
        }
    }

    private Dictionary<string, DateTimeOffset> Load()
    {
        if (_shown is not null)
        {
            return _shown;
        }

        try
        {
            // A file containing the JSON literal null deserializes to null, and the code then uses
            // an empty dictionary.
            _shown = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, DateTimeOffset>>(File.ReadAllText(FilePath)) ?? []
                : [];
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // An unreadable or corrupt file is treated as empty. Past reminders may then show once
            // more, but startup does not fail.
            _shown = [];
        }

        return _shown;
    }

    private void Save(Dictionary<string, DateTimeOffset> shown)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);

            // Writing to a temp file and then moving it over the target means a failed write
            // leaves the previous file whole.
            var temp = FilePath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(shown));
            File.Move(temp, FilePath, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            DesktopDiagnostics.Record(ex, "Reminders.Save");
        }
    }

    private static readonly TimeSpan Retention = TimeSpan.FromDays(7);
}
