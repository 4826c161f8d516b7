/*
 * Replaces the scheduled reminders with a desired set. Every previously tracked id is cancelled
 * first; then, if permission allows, each desired reminder is scheduled. The id store is saved
 * after each change, so it reflects progress if a later step throws. The returned list holds the
 * ids still tracked.
 */
using GalneRen.Core.Abstractions;

namespace GalneRen.Core.Services;

public static class ReminderBatch
{
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(15);

    public static async Task<IReadOnlyList<string>> ApplyAsync(
        INotificationScheduler scheduler,
        IReminderIdStore ids,
        IReadOnlyList<LocalReminder> desired,
        Func<Task<bool>>? ensurePermission = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(scheduler);
        ArgumentNullException.ThrowIfNull(ids);
        ArgumentNullException.ThrowIfNull(desired);

        var tracked = new List<string>(ids.Load());

        foreach (var id in tracked.ToList())
        {
            // A failed cancel keeps its id tracked, so the next run retries it, while cancellation
            // still propagates.
            try
            {
                await scheduler.CancelAsync(id, ct).ConfigureAwait(false);
                tracked.Remove(id);
                ids.Save(tracked);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
            }
        }

        if (desired.Count == 0)
        {
            return tracked;
        }

        // Permission is only asked once there is something to schedule. A refusal returns after
        // the cancellations are already done.
        if (ensurePermission is not null && !await ensurePermission().ConfigureAwait(false))
        {
            return tracked;
        }

        foreach (var reminder in desired)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                await scheduler.ScheduleAsync(reminder, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // A reminder that fails to schedule is not tracked, and the loop moves on to the
                // next one.
                continue;
            }

            if (!tracked.Contains(reminder.Id))
            {
                tracked.Add(reminder.Id);
                ids.Save(tracked);
            }
        }

        return tracked;
    }
}
