using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// EN: Which on-device reminders belong to the appointments currently on the
///     calendar. Pure and synchronous: it decides, it never loads or fires.
///
///     EN juniors: one appointment carries two early warnings — the configured
///     buffer ("Vorwarnung") and the travel time — so one early warning fires at
///     (start − buffer − travel), and a travel-only appointment still gets one at
///     (start − travel). Both parts come from THAT appointment and nothing else.
/// DE: Welche geräteinternen Erinnerungen zu den jetzt im Kalender stehenden
///     Terminen gehören. Rein und synchron: sie ENTSCHEIDET, sie lädt und feuert
///     nie.
///
///     DE-Lehrverweis: ein Termin trägt zwei Vorwarnungen — Puffer
///     („Vorwarnung") und Fahrzeit — ein Weckruf feuert also bei (Beginn − Puffer
///     − Fahrzeit), und ein reiner Fahrt-Termin bekommt einen bei (Beginn −
///     Fahrzeit). Beide Teile stammen von DIESEM Termin und von nichts anderem.
/// </summary>
public static class AppointmentReminderPlanner
{
    public const int DefaultHorizonDays = 14;
    public const int DefaultMaxReminders = 30;

    /// <summary>
    /// EN: Stable per appointment — the same id on every later sync replaces the
    ///     reminder; a changed appointment replaces its content, not its address.
    /// DE: Stabil je Termin — dieselbe Id beim späteren Abgleich ersetzt die
    ///     Erinnerung; ein geänderter Termin ersetzt ihren Inhalt, nicht ihre
    ///     Adresse.
    /// </summary>
    public static string ReminderId(Guid appointmentId)
    {
        // "N" formats the Guid as 32 hex digits without dashes, giving an id like "appt-" followed
        // by those digits, identical on every sync.
        return $"appt-{appointmentId:N}";
    }

    /// <summary>
    /// EN: One appointment's reminder, or <c>null</c> when it must not disturb —
    ///     only prepared appointments with a buffer or a travel time get one.
    /// DE: Die Erinnerung eines Termins oder <c>null</c>, wenn er nicht stören
    ///     darf — nur vorbereitete Termine mit Puffer oder Fahrzeit bekommen eine.
    /// </summary>
    public static AppointmentReminderPlan? PlanOne(Appointment appointment)
    {
        ArgumentNullException.ThrowIfNull(appointment);

        // Only planned appointments are warned about; every other state gets no reminder.
        if (appointment.State != AppointmentState.Planned)
        {
            return null;
        }

        // A null, zero or negative buffer counts as 0, so a negative setting can never push the
        // fire time after the start.
        var bufferMinutes = appointment.ReminderMinutesBefore is { } buffer && buffer > 0
            ? buffer
            : 0;
        var travelMinutes = appointment.ExpectedTravelMinutes is { } travel && travel > 0
            ? travel
            : 0;

        // Without any lead time a reminder would fire exactly at the start, so no reminder is
        // made.
        if (bufferMinutes == 0 && travelMinutes == 0)
        {
            return null;
        }

        // Example: a 10:00 start with a 15-minute buffer and 30 minutes of travel fires at 09:15.
        var fireAtLocal = appointment.PlannedStartLocal.AddMinutes(-(bufferMinutes + travelMinutes));
        return new AppointmentReminderPlan(ReminderId(appointment.Id), appointment, fireAtLocal, travelMinutes);
    }

    /// <summary>
    /// EN: The backlog to register now: future, not yet past, within the horizon and
    ///     capped, earliest first.
    /// DE: Der nachzureichende Bestand: zukünftig, noch nicht vorbei, im Rahmen und
    ///     gedeckelt, früheste zuerst.
    /// </summary>
    public static IReadOnlyList<AppointmentReminderPlan> Plan(
        IEnumerable<Appointment> appointments,
        DateTime nowLocal,
        int horizonDays = DefaultHorizonDays,
        int maxReminders = DefaultMaxReminders)
    {
        ArgumentNullException.ThrowIfNull(appointments);

        // Example: with now at 1 March 08:00 and 14 days, reminders up to 15 March 08:00 inclusive
        // are kept.
        var until = nowLocal.AddDays(horizonDays);
        return appointments
            .Select(PlanOne)
            .OfType<AppointmentReminderPlan>()
            .Where(plan => plan.FireAtLocal > nowLocal && plan.FireAtLocal <= until)
            .OrderBy(static plan => plan.FireAtLocal)
            .Take(maxReminders)
            .ToList();
    }

    /// <summary>
    /// EN: The reminders that have fired but whose appointment is still ahead, minus
    ///     the ones already remembered — ready to be shown as in-app notifications.
    ///     Self-healing: a reminder changed mid-lead-time still surfaces once, in its
    ///     current shape, because the shown-marker only blocks the exact same reminder.
    /// DE: Die Erinnerungen, die gefeuert haben, deren Termin aber noch vor uns liegt,
    ///     abzüglich der schon gemerkten — bereit, als App-Mitteilung gezeigt zu
    ///     werden. Selbstheilend: eine Erinnerung, die inmitten der Vorlaufzeit
    ///     geändert wird, erscheint dennoch einmal, in ihrer jetzigen Gestalt, weil der
    ///     Gezeigt-Merker nur genau dieselbe Erinnerung sperrt.
    /// </summary>
    public static IReadOnlyList<AppointmentReminderPlan> Due(
        IEnumerable<Appointment> appointments,
        DateTime nowLocal,
        IReadOnlySet<string> alreadyShown)
    {
        ArgumentNullException.ThrowIfNull(appointments);
        ArgumentNullException.ThrowIfNull(alreadyShown);

        return appointments
            .Select(PlanOne)
            .OfType<AppointmentReminderPlan>()
            .Where(plan => plan.FireAtLocal <= nowLocal
                           && plan.Appointment.PlannedStartLocal > nowLocal
                           && !alreadyShown.Contains(ShownKey(plan)))
            .OrderBy(static plan => plan.Appointment.PlannedStartLocal)
            .ToList();
    }

    /// <summary>
    /// EN: The start text for a reminder's body — plain time when the appointment
    ///     is on the reminder's own day, with the date prefixed when it is on
    ///     another day, so a tomorrow-morning reminder is never misread as already
    ///     running now.
    /// DE: Der Beginntext für den Text einer Erinnerung — bloß die Zeit, wenn der
    ///     Termin am Tag der Erinnerung liegt, mit vorangestelltem Datum, wenn er an
    ///     einem anderen Tag liegt, damit eine Erinnerung für morgen früh nie als
    ///     schon laufend gelesen wird.
    /// </summary>
    public static string StartText(AppointmentReminderPlan plan)
    {
        // Compares the appointment's calendar day with the day the reminder fires. Example: a
        // 07:00 start fired at 23:30 the day before gives "dd.MM. 07:00".
        return plan.Appointment.Date == DateOnly.FromDateTime(plan.FireAtLocal)
            ? plan.Appointment.PlannedStart.ToString("HH:mm")
            : $"{plan.Appointment.Date:dd.MM.} {plan.Appointment.PlannedStart:HH:mm}";
    }

    /// <summary>
    /// EN: The store key remembering a shown reminder — the reminder's ADDRESS plus
    ///     its fire time, never the content, so a changed warning in the same
    ///     appointment is a new key and surfaces again.
    /// DE: Der Merk-Schlüssel einer gezeigten Erinnerung — die ADRESSE der
    ///     Erinnerung plus ihre Feuerzeit, nie der Inhalt, damit eine geänderte
    ///     Vorwarnung im selben Termin ein neuer Schlüssel ist und erneut
    ///     erscheint.
    /// </summary>
    public static string ShownKey(AppointmentReminderPlan plan)
    {
        // The fire time is kept to the minute, so two fire times in the same minute give the same
        // key.
        return $"{plan.Id}@{plan.FireAtLocal:yyyyMMddHHmm}";
    }
}
