/*
 * Holds one timestamped, highly sensitive progress note, linked to its goal only through GoalId.
 */
namespace GalneRen.Core.Domain;

/// <summary>
/// Ein eingetragener Fortschritt am Ziel.
/// </summary>
public sealed class GoalProgressEntry : EntityBase
{
    public Guid GoalId { get; set; }
    public DateTimeOffset At { get; set; }

    [Classified(DataSensitivity.HighlySensitive)]
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Null when the note changed no status.
    /// </summary>
    public GoalStatus? StatusChangedTo { get; set; }
}
