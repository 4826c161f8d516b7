using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// EN: Building and applying the on-device appointment reminders through a
///     caller-supplied scheduler — one implementation, so every caller agrees
///     about which appointments are warned about, when, and how the texts are
///     built.
/// DE: Das Aufbauen und Einspielen der geräteinternen Termin-Erinnerungen über
///     einen vom Aufrufer gereichten Planer — eine einzige Umsetzung, damit alle
///     Aufrufer sich einig sind, WELCHE Termine gewarnt werden, WANN und wie die
///     Texte entstehen.
/// </summary>
public static class AppointmentReminderSync
{
    /// <summary>
    /// EN: The reminders to register now: the appointments on the calendar — from
    ///     today to the end of the planning horizon — run through the shared decision
    ///     (<see cref="AppointmentReminderPlanner.Plan"/>). Pure except for the
    ///     store reads; nothing is registered yet, so the caller can show exactly
    ///     what will be there.
    /// DE: Die jetzt einzureichenden Erinnerungen: die Termine im Kalender — vom
    ///     Heute bis zum Ende des Planungshorizonts — durch die gemeinsame
    ///     Entscheidung geschickt (<see cref="AppointmentReminderPlanner.Plan"/>).
    ///     Bis auf die Speicher-Lesevorgänge rein; noch nichts eingereicht, der
    ///     Aufrufer kann also zeigen, was genau dann vorhanden sein wird.
    /// </summary>
    public static async Task<IReadOnlyList<LocalReminder>> BuildAsync(
        IDataStore store,
        DateTime nowLocal,
        bool showAlias,
        AppointmentNotificationTexts texts,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(texts);

        // Today is taken as the local calendar day of nowLocal, not as a rolling 24 hours.
        var today = DateOnly.FromDateTime(nowLocal);
        // One day past the horizon is loaded because Plan counts the horizon from now, not from
        // midnight; an appointment on the last day can still fire inside the window.
        var appointments = await store
            .GetAppointmentsInRangeAsync(today, today.AddDays(AppointmentReminderPlanner.DefaultHorizonDays + 1), ct)
            .ConfigureAwait(false);

        // Plan is called with its default horizon and cap, which must match the range loaded
        // above.
        var plans = AppointmentReminderPlanner.Plan(appointments, nowLocal);
        if (plans.Count == 0)
        {
            // Returning early skips reading the cases when no reminder is planned.
            return [];
        }

        // EN: The case alias is shown only when the user chose that setting;
        //     otherwise the reminder carries the caller's generic title.
        // DE: Der Deckname des Falls wird nur gezeigt, wenn der Nutzer die
        //     Einstellung gewählt hat; sonst trägt die Erinnerung den allgemeinen
        //     Titel des Aufrufers.
        var aliases = showAlias
            ? (await store.GetCasesAsync(includeArchived: true, ct).ConfigureAwait(false))
                .ToDictionary(static c => c.Id, static c => c.Alias)
            : new Dictionary<Guid, string>();

        var culture = System.Globalization.CultureInfo.CurrentCulture;
        return plans
            .Select(plan =>
            {
                // The generic title is used when the case is unknown or its alias is blank, so a
                // title is never empty.
                var title = showAlias
                            && aliases.TryGetValue(plan.Appointment.CaseId, out var alias)
                            && !string.IsNullOrWhiteSpace(alias)
                    ? alias
                    : texts.Title;

                // EN: The body carries the day whenever the appointment is not on the
                //     reminder's own day, so a reminder fired in the small hours for a
                //     later morning never reads as "starts now".
                // DE: Der Text nennt den Tag, sobald der Termin nicht am eigenen Tag der
                //     Erinnerung liegt, damit eine mitten in der Nacht gefeuerte Erinnerung
                //     für einen späteren Vormittag nie als „fängt jetzt an" gelesen wird.
                var body = string.Format(culture, texts.BodyFormat, AppointmentReminderPlanner.StartText(plan));
                // The travel part is only added when travel time exists; a buffer-only reminder
                // shows just the start.
                if (plan.TravelMinutes > 0)
                {
                    body = $"{body} · {string.Format(culture, texts.TravelFormat, plan.TravelMinutes)}";
                }

                // The DateTimeOffset constructor reads the DateTime's Kind; for an Unspecified or
                // Local value it applies the machine's local offset.
                return new LocalReminder(plan.Id, title, body, new DateTimeOffset(plan.FireAtLocal));
            })
            .ToList();
    }

    /// <summary>
    /// EN: Builds the reminders — or, when switched off, an empty set — and hands
    ///     them to the scheduler. Returns the ids that were actually registered.
    /// DE: Baut die Erinnerungen — oder, wenn ausgeschaltet, eine leere Menge —
    ///     und reicht sie an den Planer. Liefert die tatsächlich eingereichten
    ///     Ids zurück.
    /// </summary>
    public static async Task<IReadOnlyList<string>> ApplyAsync(
        INotificationScheduler scheduler,
        IReminderIdStore ids,
        IDataStore store,
        DateTime nowLocal,
        bool enabled,
        bool showAlias,
        AppointmentNotificationTexts texts,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(scheduler);

        // When reminders are turned off, an empty set is still passed on, so the batch is applied
        // with no reminders.
        var reminders = enabled
            ? await BuildAsync(store, nowLocal, showAlias, texts, ct).ConfigureAwait(false)
            : [];

        return await ReminderBatch.ApplyAsync(scheduler, ids, reminders, scheduler.EnsurePermissionAsync, ct)
            .ConfigureAwait(false);
    }
}
