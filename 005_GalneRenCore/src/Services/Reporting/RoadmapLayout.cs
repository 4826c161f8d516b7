namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Connects a goal bar to its predecessor bar: from the end of the predecessor to the start
/// of the goal, each at its bar's vertical centre.
/// </summary>
public sealed record RoadmapConnector(double X1, double Y1, double X2, double Y2);

/// <summary>
/// Where a review checkpoint marker sits: on the checkpoint row, horizontally at its own date.
/// </summary>
public sealed record RoadmapCheckpointShape(RoadmapCheckpoint Checkpoint, double X, double Y, double Size);

/// <summary>
/// One monthly bucket's bar: its full height, and the height of its face-to-face share (see
/// <see cref="RoadmapBucket.FaceToFaceMinutes"/>).
/// </summary>
public sealed record RoadmapBarShape(RoadmapBucket Bucket, double X, double Y, double Width, double Height, double FaceToFaceHeight);

/// <summary>
/// Platform-independent layout of a <see cref="CaseRoadmap"/> chart: every position a renderer
/// needs, computed once so each platform only has to paint it.
/// </summary>
public sealed class RoadmapLayoutResult
{
    public required double Width { get; init; }
    public required double Height { get; init; }
    public required double LeftMargin { get; init; }

    /// <summary>Y of the time axis, just below the bucket columns.</summary>
    public required double AxisY { get; init; }
    public required double TodayX { get; init; }

    /// <summary>Top/bottom of the plotting area the bucket columns occupy, in pixels.</summary>
    public required double ChartTop { get; init; }
    public required double ChartBottom { get; init; }

    /// <summary>Y of the dashed <see cref="CaseRoadmap.MonthlyTargetMinutes"/> line, or <see langword="null"/> when no target is set.</summary>
    public required double? TargetLineY { get; init; }
    public required IReadOnlyList<RoadmapTick> Ticks { get; init; }
    public required IReadOnlyList<RoadmapGoalShape> Goals { get; init; }
    public required IReadOnlyList<RoadmapConnector> Connectors { get; init; }
    public required IReadOnlyList<RoadmapCheckpointShape> Checkpoints { get; init; }
    public required IReadOnlyList<RoadmapBarShape> Bars { get; init; }
}

public static class RoadmapLayout
{
    /// <summary>
    /// One fixed, uniform pixel height per goal row, regardless of how many rows there are.
    /// <see cref="PreferredHeight"/>/<see cref="Compute"/> grow the chart to fit the rows rather
    /// than dividing its height among them.
    /// </summary>
    public const double LaneHeight = 26;

    /// <summary>Blank gap between consecutive goal rows, so two horizontally adjacent bars never visually merge into one block.</summary>
    public const double LaneGap = 6;

    /// <summary>Height of the row of checkpoint markers below the goal rows.</summary>
    public const double CheckpointRowHeight = 34;

    /// <summary>
    /// Height of the shared bucket-column area — kept fixed; the target line is scaled into this
    /// area rather than growing the chart.
    /// </summary>
    public const double ChartHeight = 70;

    public const double AxisHeight = 22;

    /// <summary>Vertical padding above the goal rows and below the axis.</summary>
    public const double TopPadding = 8;

    /// <summary>
    /// The chart's natural total height, used by <see cref="Compute"/> when no explicit height
    /// is given.
    /// </summary>
    public static double PreferredHeight(CaseRoadmap roadmap)
    {
        ArgumentNullException.ThrowIfNull(roadmap);

        // An empty roadmap still reserves one goal row, so the checkpoint row and columns keep
        // their places; Compute uses the same rule.
        int goalRowCount = Math.Max(1, roadmap.Goals.Count);
        return TopPadding
            + goalRowCount * (LaneHeight + LaneGap)
            + CheckpointRowHeight
            + ChartHeight
            + AxisHeight
            + TopPadding;
    }

    /// <summary>
    /// Computes the full layout; the height is taken from <see cref="PreferredHeight"/> when no
    /// explicit <paramref name="height"/> is given.
    /// </summary>
    public static RoadmapLayoutResult Compute(CaseRoadmap roadmap, double width, double? height = null, double leftMargin = 4, double rightMargin = 8)
    {
        ArgumentNullException.ThrowIfNull(roadmap);

        double renderedHeight = height ?? PreferredHeight(roadmap);
        // At least one pixel wide, so a width smaller than the margins still yields positions.
        double plotWidth = Math.Max(1, width - leftMargin - rightMargin);
        int startDay = roadmap.Start.DayNumber;
        // The span is at least one day so a roadmap whose end equals its start does not divide by
        // zero.
        int spanDays = Math.Max(1, roadmap.End.DayNumber - startDay);

        // Dates outside Start..End are clamped to the plot edges, so goals, checkpoints and the
        // today marker never leave the plot area.
        double XAt(DateOnly d) => leftMargin + Math.Clamp((double)(d.DayNumber - startDay) / spanDays, 0, 1) * plotWidth;

        int goalRowCount = Math.Max(1, roadmap.Goals.Count);
        double goalsTop = TopPadding;
        double checkpointY = goalsTop + goalRowCount * (LaneHeight + LaneGap) + CheckpointRowHeight / 2;
        double chartTop = goalsTop + goalRowCount * (LaneHeight + LaneGap) + CheckpointRowHeight;
        double chartBottom = chartTop + ChartHeight;
        double axisY = chartBottom + 4;

        var goals = new List<RoadmapGoalShape>();
        var goalShapesById = new Dictionary<Guid, RoadmapGoalShape>();
        foreach (var goal in roadmap.Goals)
        {
            // Rows are placed by the goal's Order, not by its position in the list, so Order is
            // expected to run from 0 to Goals.Count - 1; a larger value puts the bar below the
            // goal rows, into the checkpoint row.
            double y = goalsTop + goal.Order * (LaneHeight + LaneGap);
            double x0 = XAt(goal.Start);
            bool ongoing = goal.Target is null && goal.Achieved is null;
            // An achieved date wins over a target date; a goal with neither runs to the end of the
            // roadmap and is marked ongoing.
            DateOnly end = goal.Achieved ?? goal.Target ?? roadmap.End;
            double x1 = XAt(end);
            // A bar shorter than 6 pixels (same start and end, or an end before the start) is
            // widened to 6 pixels so it stays visible, but never past the right edge of the plot.
            if (x1 - x0 < 6)
            {
                x1 = Math.Min(leftMargin + plotWidth, x0 + 6);
            }

            double? checkpointX = goal.ReviewId is { } rid
                ? roadmap.Checkpoints.FirstOrDefault(c => c.Id == rid) is { } checkpoint ? XAt(checkpoint.Date) : null
                : null;
            var shape = new RoadmapGoalShape(goal, x0, x1, y, LaneHeight, ongoing, goal.Achieved is { } a ? XAt(a) : null, checkpointX);
            goals.Add(shape);
            goalShapesById[goal.Id] = shape;
        }

        var connectors = new List<RoadmapConnector>();
        foreach (var goal in goals)
        {
            // A predecessor that is not among the roadmap's goals draws no connector instead of
            // failing.
            if (goal.Goal.PredecessorId is not { } predecessorId || !goalShapesById.TryGetValue(predecessorId, out var predecessor))
            {
                continue;
            }

            connectors.Add(new RoadmapConnector(predecessor.X2, predecessor.Y + predecessor.Height / 2, goal.X1, goal.Y + goal.Height / 2));
        }

        var checkpoints = roadmap.Checkpoints
            .Select(c => new RoadmapCheckpointShape(c, XAt(c.Date), checkpointY, 14))
            .ToList();

        // The target is included in the maximum so the dashed target line always stays inside the
        // column area even when every bucket is below it.
        int maxPlanned = Math.Max(roadmap.MaxBucketMinutes, roadmap.MonthlyTargetMinutes ?? 0);
        // With no minutes logged and no target, 60 stands in as the scale so the divisions below
        // never divide by zero; all bars then have zero height.
        if (maxPlanned <= 0)
        {
            maxPlanned = 60;
        }

        var bars = new List<RoadmapBarShape>();
        foreach (var bucket in roadmap.Buckets)
        {
            double left = XAt(bucket.Start);
            // Bucket End is inclusive, so the right edge is the day after it, capped at the
            // roadmap end so the last column does not get clamped differently from the others.
            double right = XAt(bucket.End.AddDays(1) > roadmap.End ? roadmap.End : bucket.End.AddDays(1));
            // Two pixels are taken off for a gap between columns (one on each side, hence left + 1
            // below), with a floor of 2 pixels for very narrow months.
            double width_ = Math.Max(2, right - left - 2);
            // Bar heights are scaled against maxPlanned, so a bucket of 30 minutes with maxPlanned
            // 120 is 70 * 30 / 120 = 17.5 pixels tall; the tallest bucket or the target, whichever
            // is larger, reaches the top of the column area.
            double barHeight = ChartHeight * bucket.Minutes / maxPlanned;
            double faceHeight = ChartHeight * bucket.FaceToFaceMinutes / maxPlanned;
            bars.Add(new RoadmapBarShape(bucket, left + 1, chartBottom - barHeight, width_, barHeight, faceHeight));
        }

        var ticks = new List<RoadmapTick>();
        int bucketCount = roadmap.Buckets.Count;
        // Tick density thins as months grow: every month up to 8, every 2nd up to 16, every 3rd up
        // to 36, otherwise every 6th, so labels do not overlap.
        int step = bucketCount <= 8 ? 1 : bucketCount <= 16 ? 2 : bucketCount <= 36 ? 3 : 6;
        for (int i = 0; i < bucketCount; i += step)
        {
            RoadmapBucket bucket = roadmap.Buckets[i];
            // Month names only appear when every month is labelled; sparser ticks use "MM/yy" so
            // the year stays readable.
            string label = step == 1
                ? bucket.Start.ToString("MMM", System.Globalization.CultureInfo.GetCultureInfo("de-DE"))
                : bucket.Start.ToString("MM/yy", System.Globalization.CultureInfo.InvariantCulture);
            // The flag marks January ticks, where a new year begins.
            ticks.Add(new RoadmapTick(XAt(bucket.Start), label, bucket.Start.Month == 1));
        }

        // A target of zero or less draws no line.
        double? targetY = roadmap.MonthlyTargetMinutes is { } target and > 0
            ? chartBottom - ChartHeight * target / maxPlanned
            : null;

        return new RoadmapLayoutResult
        {
            Width = width,
            Height = renderedHeight,
            LeftMargin = leftMargin,
            AxisY = axisY,
            TodayX = XAt(roadmap.Today),
            ChartTop = chartTop,
            ChartBottom = chartBottom,
            TargetLineY = targetY,
            Ticks = ticks,
            Goals = goals,
            Connectors = connectors,
            Checkpoints = checkpoints,
            Bars = bars,
        };
    }

    /// <summary>
    /// The status-to-colour mapping as hex strings, separate from any one platform's
    /// <c>Color</c> type.
    /// </summary>
    public static string StatusColor(Domain.GoalStatus status) => status switch
    {
        Domain.GoalStatus.Achieved => "#3BA55D",
        Domain.GoalStatus.Active => "#0E4D52",
        Domain.GoalStatus.Paused => "#E0A400",
        Domain.GoalStatus.Ended => "#8A8A8A",
        _ => "#3BB6BC",
    };

    public static string CheckpointColor(Domain.HelpPlanReviewStatus status) => status switch
    {
        Domain.HelpPlanReviewStatus.Held => "#3BA55D",
        Domain.HelpPlanReviewStatus.Cancelled => "#D9534F",
        _ => "#E0A400",
    };
}
