/*
 * Two sets of string constants for standalone account deletion: statuses that report an outcome,
 * and states that track its progress.
 */
namespace GalneRen.Licensing.Contracts;

public static class StandaloneDeletionStatuses
{
    public const string Deleted = "deleted";
    /// <summary>
    /// Differs from StandaloneDeletionStates.Scheduled, whose text is "scheduled".
    /// </summary>
    public const string Scheduled = "deletion_scheduled";
}

public static class StandaloneDeletionStates
{
    public const string Scheduled = "scheduled";
    public const string InProgress = "in_progress";
    public const string ManualReview = "manual_review";
    public const string Completed = "completed";
}
