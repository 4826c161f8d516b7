using System.Globalization;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>The single aggregate count rendered on the app icon (PRD §16.2).</summary>
/// <param name="Planning">Overdue tasks plus overdue appointments the user has not dealt with.</param>
/// <param name="Signatures">Outstanding customer signatures.</param>
/// <param name="Sync">Unresolved sync conflicts plus an "autopilot paused" flag.</param>
public sealed record AttentionCounts(int Planning, int Signatures, int Sync)
{
    public static AttentionCounts None { get; } = new(0, 0, 0);

    /// <summary>
    /// Negative parts are clamped to zero one by one, so a negative count cannot cancel out a
    /// positive one. Example: (3, -2, 1) gives 4, not 2.
    /// </summary>
    public int Total => Math.Max(0, Planning) + Math.Max(0, Signatures) + Math.Max(0, Sync);
}

/// <summary>A future instant at which <see cref="AttentionBadge.Forecast"/> grows.</summary>
/// <param name="AtLocal">Minute-truncated device-local timestamp.</param>
/// <param name="Count">Estimated badge total if nothing else changes between now and then.</param>
public sealed record BadgeForecastPoint(DateTime AtLocal, int Count);

/// <summary>
/// Pure policy for the badge and its in-app counterpart (PRD §16.2: Badge = Planning + Signatures +
/// Synchronisation; user decision 2026-04-14: overdue time-recording entries do NOT count). No I/O.
/// </summary>
/// <remarks>
/// The overdue appointment window is fixed at <see cref="AppointmentWindowDays"/> calendar days:
/// every overdue appointment in that window is counted. <see cref="Forecast"/>'s
/// <paramref name="maxPoints"/> bounds the number of forecast points; <see cref="AppointmentWindowDays"/>
/// and <see cref="ForecastHorizonDays"/> are fixed calendar windows.
/// </remarks>
public static class AttentionBadge
{
    /// <summary>Overdue appointments are only counted when they start within this many days.</summary>
    public const int AppointmentWindowDays = 30;

    /// <summary>The badge forecast looks this many days past now.</summary>
    public const int ForecastHorizonDays = 3;

    /// <summary>Default cap on forecast points.</summary>
    public const int MaxForecastPoints = 16;

    /// <summary>
    /// Start of the appointment counting window: <paramref name="today"/> minus 29 whole calendar
    /// days, i.e. an inclusive 30-day window ending today. An appointment whose date is older is not counted.
    /// </summary>
    public static DateOnly AppointmentWindowStart(DateOnly today) => today.AddDays(-(AppointmentWindowDays - 1));

    /// <summary>All overdue appointments in the 30-day window ending <paramref name="now"/>.</summary>
    public static IReadOnlyList<Appointment> OverdueAppointments(IEnumerable<Appointment> appointments, DateTime now)
    {
        ArgumentNullException.ThrowIfNull(appointments);
        DateOnly start = AppointmentWindowStart(DateOnly.FromDateTime(now));
        return appointments
            .Where(a => a.Date >= start && AppointmentWorkflow.IsOverdue(a, now))
            .OrderBy(a => a.PlannedStartLocal)
            .ToList();
    }

    /// <summary>The <see cref="OverdueAppointments"/> subset strictly earlier than today — what the home screen groups separately (PRD §16.22.3).</summary>
    public static IReadOnlyList<Appointment> OverdueBeforeToday(IEnumerable<Appointment> appointments, DateTime now)
    {
        DateOnly today = DateOnly.FromDateTime(now);
        // Overdue appointments dated today are left out of this list but still counted in
        // OverdueAppointments.
        return OverdueAppointments(appointments, now).Where(a => a.Date < today).ToList();
    }

    /// <summary>PRD §16.2: overdue tasks plus overdue appointments the user has not dealt with.</summary>
    public static int PlanningCount(IEnumerable<WorkTask> tasks, IEnumerable<Appointment> appointments, DateTime now)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        // Appointments are null-checked inside OverdueAppointments, so only tasks need a check
        // here.
        return TaskFilter.InBucket(tasks, TaskBucket.Overdue, now).Count + OverdueAppointments(appointments, now).Count;
    }

    /// <summary>PRD §16.2: unresolved sync conflicts plus "autopilot paused" as one attention signal.</summary>
    public static int SyncCount(int conflictCount, bool attentionRequired) =>
        Math.Max(0, conflictCount) + (attentionRequired ? 1 : 0);

    /// <summary>
    /// The first instant a <b>task</b> becomes overdue: one minute after its due local time (or the
    /// start of the following day when time-of-day is unset). Null for done tasks and tasks without a due date.
    /// </summary>
    public static DateTime? BecomesOverdueAt(WorkTask task)
    {
        ArgumentNullException.ThrowIfNull(task);
        if (task.Status == WorkTaskStatus.Done || task.DueDate is not { } due)
        {
            return null;
        }
        // With a due time, overdue starts one minute later: due 14:00 gives 14:01. Without one, it
        // starts at midnight after the due date, so the whole due day is still on time.
        DateTime dueMoment = task.DueTime is { } time
            ? due.ToDateTime(time).AddMinutes(1)
            : due.AddDays(1).ToDateTime(TimeOnly.MinValue);
        return dueMoment;
    }

    /// <summary>The first instant an <b>appointment</b> becomes overdue — its planned end — when still undealt-with.</summary>
    public static DateTime? BecomesOverdueAt(Appointment appointment)
    {
        ArgumentNullException.ThrowIfNull(appointment);
        return appointment.State == AppointmentState.Planned ? appointment.PlannedEndLocal : null;
    }

    /// <summary>
    /// A short look-ahead of the badge count: starting from
    /// <paramref name="currentTotal"/> at <paramref name="now"/>, one entry per distinct
    /// minute-truncated instant a task or appointment becomes overdue (see
    /// <see cref="BecomesOverdueAt"/>) after <paramref name="now"/> and at or before <paramref name="horizon"/>,
    /// carrying the count accumulated up to and including that instant. At most <paramref name="maxPoints"/>
    /// points (earliest first).
    /// </summary>
    public static IReadOnlyList<BadgeForecastPoint> Forecast(
        int currentTotal,
        IEnumerable<WorkTask> tasks,
        IEnumerable<Appointment> appointments,
        DateTime now,
        DateTime horizon,
        int maxPoints = MaxForecastPoints)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        ArgumentNullException.ThrowIfNull(appointments);
        // A non-positive cap or an empty or reversed horizon gives an empty forecast instead of
        // throwing.
        if (maxPoints <= 0 || horizon <= now)
        {
            return [];
        }

        // Items that are already overdue (at or before now) are left out because currentTotal is
        // expected to count them already.
        var candidates = tasks.Select(BecomesOverdueAt).Concat(appointments.Select(BecomesOverdueAt))
            .Where(t => t is { } v && v > now && v <= horizon)
            .Select(t => TruncateToMinute(t!.Value))
            .GroupBy(t => t)
            .OrderBy(g => g.Key)
            .Take(maxPoints);

        var points = new List<BadgeForecastPoint>();
        // The count is cumulative: each point includes every earlier point's growth.
        int running = Math.Max(0, currentTotal);
        foreach (var group in candidates)
        {
            running += group.Count();
            points.Add(new BadgeForecastPoint(group.Key, running));
        }
        return points;
    }

    /// <summary>iOS "99+" display rule (PRD §16.2): the number itself up to 99, then "99+".</summary>
    public static string? BadgeText(int count) =>
        count <= 0 ? null : count <= 99 ? count.ToString(CultureInfo.InvariantCulture) : "99+";

    /// <summary>
    /// Seconds and sub-second ticks are dropped, and the DateTimeKind is kept so the local
    /// timestamps still compare correctly.
    /// </summary>
    private static DateTime TruncateToMinute(DateTime value) =>
        new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);
}
