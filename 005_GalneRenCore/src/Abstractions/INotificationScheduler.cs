/*
 * Platform hook for local reminders.
 */
namespace GalneRen.Core.Abstractions;

/// <summary>Schedules and cancels local reminders.</summary>
public interface INotificationScheduler
{
    /// <summary>
    /// Takes no cancellation token; the bool result reports whether permission is granted.
    /// </summary>
    Task<bool> EnsurePermissionAsync();
    Task ScheduleAsync(LocalReminder reminder, CancellationToken ct = default);
    Task CancelAsync(string id, CancellationToken ct = default);
    Task CancelAllAsync(CancellationToken ct = default);
}
