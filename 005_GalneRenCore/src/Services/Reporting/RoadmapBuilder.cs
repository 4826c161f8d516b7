/*
 * Builds a roadmap for one case from its goals, help-plan reviews, help-plan meeting appointments
 * and activity entries, ignoring items that belong to other cases. Build orders the goals through
 * OrderGoals and merges reviews with help-plan meetings that no review links to into checkpoints
 * sorted by date. It then widens a date range to whole months and sums activity minutes per month
 * bucket. The weekly target comes from ActivityReportBuilder, using a context built from the case.
 */
namespace GalneRen.Core.Services.Reporting;

using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

/// <summary>Pure roadmap builder.</summary>
public static class RoadmapBuilder
{
    public static CaseRoadmap Build(
        Case @case,
        IEnumerable<Goal> goals,
        IEnumerable<HelpPlanReview> reviews,
        IEnumerable<Appointment> appointments,
        IEnumerable<ActivityReportEntry> entries,
        DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(@case);
        ArgumentNullException.ThrowIfNull(goals);
        ArgumentNullException.ThrowIfNull(reviews);
        ArgumentNullException.ThrowIfNull(appointments);
        ArgumentNullException.ThrowIfNull(entries);

        // Goals come back with each predecessor placed before its successor.
        var orderedGoals = OrderGoals([.. goals.Where(g => g.CaseId == @case.Id)]);
        var rawReviews = reviews
            .Where(r => r.CaseId == @case.Id)
            .OrderBy(r => r.Date)
            .ThenBy(r => r.SortOrder)
            .ToList();
        // Meetings already referenced by a review are skipped below, so one meeting never yields
        // two checkpoints.
        var linkedAppointments = rawReviews
            .Where(r => r.AppointmentId.HasValue)
            .Select(r => r.AppointmentId!.Value)
            .ToHashSet();
        var checkpoints = new List<RoadmapCheckpoint>();
        foreach (var review in rawReviews)
            checkpoints.Add(new RoadmapCheckpoint(review.Id, review.Date, review.Title, review.Kind, review.Status, review.AppointmentId, false));
        foreach (var appointment in appointments.Where(a =>
                     a.CaseId == @case.Id && a.Kind == AppointmentKind.HelpPlanMeeting && !linkedAppointments.Contains(a.Id)))
        {
            // An ended meeting counts as completed even when its date is still ahead; any
            // non-cancelled meeting in the past is completed too.
            var status = appointment.State == AppointmentState.Cancelled
                ? HelpPlanReviewStatus.Cancelled
                : appointment.State is AppointmentState.Ended or AppointmentState.Completed || appointment.Date < today
                    ? HelpPlanReviewStatus.Held
                    : HelpPlanReviewStatus.Planned;
            checkpoints.Add(new RoadmapCheckpoint(
                appointment.Id, appointment.Date,
                CoreStrings.Get("Roadmap_HelpPlanMeeting"),
                HelpPlanReviewKind.HelpPlanMeeting, status, appointment.Id, true));
        }
        // The sort uses only the date, so reviews sharing a date are not kept in SortOrder order
        // by this step.
        checkpoints.Sort((x, y) => x.Date.CompareTo(y.Date));
        var activeEntries = entries.Where(e => e.CaseId == @case.Id).ToList();

        var rangeStart = @case.StartDate;
        var rangeDates = new List<DateOnly> { today, @case.StartDate };
        // A goal counts by its target date, or by its start date when it has no target.
        rangeDates.AddRange(orderedGoals.Select(g => g.Target ?? g.Start));
        rangeDates.AddRange(orderedGoals.Where(g => g.Achieved.HasValue).Select(g => g.Achieved!.Value));
        rangeDates.AddRange(checkpoints.Select(c => c.Date));
        rangeDates.AddRange(rawReviews.Where(r => r.NextReviewDate.HasValue).Select(r => r.NextReviewDate!.Value));
        if (@case.EndDate is { } end) rangeDates.Add(end);
        if (activeEntries.Count > 0)
        {
            rangeDates.Add(activeEntries.Min(e => e.Date));
            rangeDates.Add(activeEntries.Max(e => e.Date));
        }
        // The case start and today are always in the list, so Min and Max have values even when
        // every input collection is empty.
        var minimum = rangeDates.Min();
        var maximum = rangeDates.Max();
        if (minimum < rangeStart) rangeStart = minimum;
        var effectiveEnd = maximum;
        // Both ends snap to whole months, for example a range from mid-March to early May gives
        // firstMonth on 1 March, lastMonth on 1 May, an End of 31 May and three buckets.
        var firstMonth = new DateOnly(rangeStart.Year, rangeStart.Month, 1);
        var lastMonth = new DateOnly(effectiveEnd.Year, effectiveEnd.Month, 1);
        if (lastMonth < firstMonth) lastMonth = firstMonth;
        effectiveEnd = lastMonth.AddMonths(1).AddDays(-1);

        var buckets = new List<RoadmapBucket>();
        for (var cursor = firstMonth; cursor <= lastMonth; cursor = cursor.AddMonths(1))
        {
            var period = ReportPeriod.Month(cursor);
            // Each bucket counts only the entries whose date its month period contains, and
            // face-to-face minutes are summed separately from the total.
            var entriesInMonth = activeEntries.Where(e => period.Contains(e.Date)).ToList();
            buckets.Add(new RoadmapBucket(
                period.Start, period.End,
                entriesInMonth.Sum(e => e.Minutes),
                entriesInMonth.Where(e => e.ContactMode == ContactMode.FaceToFace).Sum(e => e.Minutes),
                entriesInMonth.Count));
        }

        var reportContext = new ActivityReportContext(
            @case.Alias, @case.FileNumber, null, @case.CaseworkerName, null,
            @case.ApprovedMinutes, @case.QuotaPeriod, @case.StartDate, @case.EndDate);
        return new CaseRoadmap
        {
            CaseId = @case.Id,
            CaseAlias = @case.Alias,
            Start = firstMonth,
            End = effectiveEnd,
            Today = today,
            Goals = orderedGoals,
            Checkpoints = checkpoints,
            Buckets = buckets,
            WeeklyTargetMinutes = ActivityReportBuilder.WeeklyTargetMinutes(reportContext),
            TotalMinutes = activeEntries.Sum(e => e.Minutes)
        };
    }

    /// <summary>
    /// Visits goals depth-first in SortOrder, then StartDate, then ordinal Title order. A goal's
    /// predecessor is emitted before the goal itself, so if B follows A but sorts first, the result
    /// is A then B. The list position becomes each goal's index.
    /// </summary>
    public static IReadOnlyList<RoadmapGoal> OrderGoals(IReadOnlyList<Goal> goals)
    {
        ArgumentNullException.ThrowIfNull(goals);
        // Two goals with the same Id make ToDictionary throw.
        var byId = goals.ToDictionary(g => g.Id);
        var ordered = new List<Goal>();
        var visited = new HashSet<Guid>();

        void Visit(Goal g, int depth)
        {
            // The visited set stops repeats and predecessor cycles, and the depth cap bounds
            // recursion to the number of goals.
            if (depth > goals.Count || !visited.Add(g.Id)) return;
            // A predecessor that is not in the list is ignored, and the goal is placed by its own
            // sort order.
            if (g.PredecessorGoalId is { } parentId && byId.TryGetValue(parentId, out var parent) && !visited.Contains(parentId))
                Visit(parent, depth + 1);
            ordered.Add(g);
        }

        foreach (var goal in goals
                     .OrderBy(g => g.SortOrder)
                     .ThenBy(g => g.StartDate)
                     .ThenBy(g => g.Title, StringComparer.Ordinal))
            Visit(goal, 0);
        return ordered.Select((g, i) => new RoadmapGoal(g.Id, g.Title, g.StartDate, g.TargetDate, g.AchievedDate,
            g.Status, i, g.PredecessorGoalId, g.ReviewId)).ToList();
    }
}
