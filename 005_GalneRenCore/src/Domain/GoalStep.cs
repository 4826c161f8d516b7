namespace GalneRen.Core.Domain;

/// <summary>
/// Unteraufgabe/Arbeitsschritt eines Ziels (frei benennbar — bewusst keine feste #1/#2/#3-Nutzerbegrifflichkeit).
/// </summary>
public sealed class GoalStep : EntityBase
{
    public Guid GoalId { get; set; }

    [Classified(DataSensitivity.HighlySensitive)]
    public string Title { get; set; } = string.Empty;
    public bool IsDone { get; set; }
    /// <summary>
    /// Orders the steps within a single goal.
    /// </summary>
    public int SortOrder { get; set; }
}
