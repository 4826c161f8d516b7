using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Ein einzelner Eintrag im Planungs-Überblick – Termin, Aufgabe oder
/// externes Event. Je nach <see cref="Kind"/> ist genau einer der
/// optionalen Payloads gesetzt.
/// </summary>
public sealed record PlanningItem(
    PlanningItemKind Kind,
    DateOnly? Date,
    TimeOnly? Time,
    Appointment? Appointment,
    WorkTask? Task,
    PlanningExternalEvent? External);

/// <summary>
/// Ein Kalendertag mit seinen geordneten Einträgen.
/// </summary>
public sealed record PlanningDay(DateOnly Date, IReadOnlyList<PlanningItem> Items);

/// <summary>
/// Datenmodell des Planungs-Überblicks: überfällige Aufgaben → getagte
/// Einträge der kommenden Tage → Aufgaben ohne Datum.
/// </summary>
public sealed record PlanningAgendaModel(
    IReadOnlyList<PlanningItem> Overdue,
    IReadOnlyList<PlanningDay> Days,
    IReadOnlyList<PlanningItem> NoDate);

/// <summary>
/// Überblick-Projektion der Domänenmodelle – Termine, offene Aufgaben und
/// optional externe Events zeitlich geordnet zusammengeführt. Die Eingaben
/// werden dabei nicht verändert.
/// </summary>
public static class PlanningAgenda
{
    /// <param name="externalEvents">
    /// Optional: externe Kalender-Events, die zusätzlich den jeweiligen
    /// Tagen zugeordnet werden.
    /// </param>
    public static PlanningAgendaModel Build(
        IReadOnlyList<Appointment> appointments,
        IReadOnlyList<WorkTask> tasks,
        DateOnly today,
        IReadOnlyList<PlanningExternalEvent>? externalEvents = null) =>
        Build(appointments, tasks, today.ToDateTime(TimeOnly.MinValue), externalEvents);

    public static PlanningAgendaModel Build(
        IReadOnlyList<Appointment> appointments,
        IReadOnlyList<WorkTask> tasks,
        DateTime now,
        IReadOnlyList<PlanningExternalEvent>? externalEvents = null)
    {
        ArgumentNullException.ThrowIfNull(appointments);
        ArgumentNullException.ThrowIfNull(tasks);

        // The DateOnly overload passes midnight, so both overloads share one today value. When the
        // full DateTime is given, overdue detection can also take the time of day into account.
        var today = DateOnly.FromDateTime(now);
        // Finished tasks never show up in any section, whatever their dates are.
        var openTasks = tasks.Where(t => !t.IsDone).ToList();

        var overdueTasks = TaskFilter.InBucket(openTasks, TaskBucket.Overdue, now);
        var overdue = overdueTasks
            .Select(TaskItem)
            .ToList();

        var noDate = TaskFilter.InBucket(openTasks, TaskBucket.NoDate, now)
            .Select(TaskItem)
            .ToList();

        var dated = new List<PlanningItem>();
        dated.AddRange(appointments.Select(a => new PlanningItem(
            PlanningItemKind.Appointment, a.Date, a.PlannedStart, a, null, null)));
        dated.AddRange(openTasks
            .Where(t => t.DueDate is { } d && d >= today && !overdueTasks.Contains(t))
            .Select(TaskItem));
        // A null list of external events just means there are none; it is not an error.
        if (externalEvents is not null)
            dated.AddRange(externalEvents.Select(e => new PlanningItem(
                PlanningItemKind.ExternalEvent, e.Date, e.Start, null, null, e)));

        // Entries without a date are dropped here. For tasks these were already gathered in
        // noDate, so only appointments or events with no date disappear. Days ascend by date.
        var days = dated
            .Where(i => i.Date is not null)
            .GroupBy(i => i.Date!.Value)
            .OrderBy(g => g.Key)
            .Select(g => new PlanningDay(g.Key, OrderWithinDay(g)))
            .ToList();

        return new PlanningAgendaModel(overdue, days, noDate);
    }

    /// <summary>Aufgabe → Plan-Eintrag mit Fälligkeitsdatum und -uhrzeit.</summary>
    private static PlanningItem TaskItem(WorkTask task) => new(
        PlanningItemKind.Task, task.DueDate, task.DueTime, null, task, null);

    /// <summary>
    /// Einträge mit Uhrzeit zuerst, nach Uhrzeit und bei Gleichstand nach
    /// Art (Reihenfolge des enum); danach Einträge ohne Uhrzeit nach
    /// Aufgaben-Priorität (absteigend) und Titel.
    /// </summary>
    private static List<PlanningItem> OrderWithinDay(IEnumerable<PlanningItem> items)
    {
        var all = items.ToList();
        // Timed entries with the same time are ordered by the enum order of their kind.
        var ranked = all.Where(i => i.Time is not null)
            .OrderBy(i => i.Time)
            .ThenBy(i => i.Kind)
            .ToList();

        // Untimed entries follow the timed ones and sort by task priority, highest first, then by
        // task title ignoring case. Appointments and external events have no task, so they count
        // as low priority with an empty title and keep their relative order among equals, because
        // OrderBy is stable.
        ranked.AddRange(all.Where(i => i.Time is null)
            .OrderByDescending(i => i.Task?.Priority ?? TaskPriority.Low)
            .ThenBy(i => i.Task?.Title ?? string.Empty, StringComparer.OrdinalIgnoreCase));
        return ranked;
    }
}
