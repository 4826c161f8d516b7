/*
 * Sorts tasks into done, no-date, overdue, today and upcoming buckets and lists one bucket in
 * display order. The DateTime overloads also treat a task due today as overdue once its due time
 * has passed.
 */
using System.Linq;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

public static class TaskFilter
{
    public static TaskBucket BucketFor(WorkTask task, DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(task);

        // Done wins over any date, so finished tasks are never overdue.
        if (task.Status == WorkTaskStatus.Done)
        {
            return TaskBucket.Done;
        }

        if (task.DueDate is null)
        {
            return TaskBucket.NoDate;
        }

        if (task.DueDate.Value < today)
        {
            return TaskBucket.Overdue;
        }

        if (task.DueDate.Value == today)
        {
            return TaskBucket.Today;
        }

        return TaskBucket.Upcoming;
    }

    public static TaskBucket BucketFor(WorkTask task, DateTime now)
    {
        var bucket = BucketFor(task, DateOnly.FromDateTime(now));
        // Example: a task due today at 09:00 with now at 10:30 gives Overdue here, while the
        // date-only overload still says Today. A task with no due time stays Today all day.
        if (bucket == TaskBucket.Today
            && task.DueTime is { } time
            && time < TimeOnly.FromDateTime(now))
        {
            return TaskBucket.Overdue;
        }

        return bucket;
    }

    public static IReadOnlyList<WorkTask> InBucket(
        IEnumerable<WorkTask> tasks,
        TaskBucket bucket,
        DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(tasks);

        var selected = tasks.Where(t => BucketFor(t, today) == bucket);
        return Order(selected, bucket).ToList();
    }

    public static IReadOnlyList<WorkTask> InBucket(
        IEnumerable<WorkTask> tasks,
        TaskBucket bucket,
        DateTime now)
    {
        ArgumentNullException.ThrowIfNull(tasks);

        var selected = tasks.Where(t => BucketFor(t, now) == bucket);
        return Order(selected, bucket).ToList();
    }

    private static IOrderedEnumerable<WorkTask> Order(IEnumerable<WorkTask> selected, TaskBucket bucket)
    {
        // NoDate lists higher Priority first, then the oldest created. Done lists the latest
        // completed first, with tasks lacking a completion time last. The rest go by earliest due
        // date, then higher Priority, then earliest due time, with no time last.
        return bucket switch
        {
            TaskBucket.NoDate => selected
                .OrderByDescending(t => t.Priority)
                .ThenBy(t => t.CreatedAt),
            TaskBucket.Done => selected.OrderByDescending(t => t.CompletedAt ?? DateTimeOffset.MinValue),
            _ => selected
                .OrderBy(t => t.DueDate ?? DateOnly.MaxValue)
                .ThenByDescending(t => t.Priority)
                .ThenBy(t => t.DueTime ?? TimeOnly.MaxValue)
        };
    }

    public static IReadOnlyList<WorkTask> RelevantForToday(IEnumerable<WorkTask> tasks, DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(tasks);

        // Merges open tasks that are overdue or due today, ordered by date alone with the earliest
        // first; due times are ignored.
        return tasks
            .Where(t => t.Status != WorkTaskStatus.Done && t.DueDate is { } d && d <= today)
            .OrderBy(t => t.DueDate!.Value)
            .ThenByDescending(t => t.Priority)
            .ToList();
    }
}
