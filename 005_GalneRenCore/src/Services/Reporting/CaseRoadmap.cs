/*
 * Carries everything needed to draw one case's roadmap over the Start–End span: goals, dated
 * review checkpoints, and time buckets with their minutes and entry counts. Two values are derived
 * here rather than stored.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

public sealed record RoadmapCheckpoint(
    Guid Id, DateOnly Date, string Title,
    HelpPlanReviewKind Kind, HelpPlanReviewStatus Status,
    Guid? AppointmentId, bool FromCalendar);

public sealed record RoadmapBucket(
    DateOnly Start, DateOnly End,
    int Minutes, int FaceToFaceMinutes, int EntryCount);

public sealed class CaseRoadmap
{
    public required Guid CaseId { get; init; }
    public required string CaseAlias { get; init; }
    public required DateOnly Start { get; init; }
    public required DateOnly End { get; init; }
    public required DateOnly Today { get; init; }
    public required IReadOnlyList<RoadmapGoal> Goals { get; init; }
    public required IReadOnlyList<RoadmapCheckpoint> Checkpoints { get; init; }
    public required IReadOnlyList<RoadmapBucket> Buckets { get; init; }
    public required int? WeeklyTargetMinutes { get; init; }
    public required int TotalMinutes { get; init; }

    /// <summary>
    /// Zero when there are no buckets, because Max would throw on an empty list.
    /// </summary>
    public int MaxBucketMinutes => Buckets.Count == 0 ? 0 : Buckets.Max(b => b.Minutes);
    /// <summary>
    /// Converts a weekly target with 52.1775 weeks per year spread over 12 months. Example: 120 ×
    /// 52.1775 / 12 = 521.775, rounded to 522.
    /// </summary>
    public int? MonthlyTargetMinutes => WeeklyTargetMinutes is { } w
        ? (int)Math.Round(w * 52.1775 / 12.0) : null;
}
