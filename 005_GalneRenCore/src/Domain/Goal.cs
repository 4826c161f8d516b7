namespace GalneRen.Core.Domain;

/// <summary>
/// Ziel (SMARTER) eines Falls.
/// Unteraufgaben laufen bewusst ueber das bestehende <c>GoalStep</c>-Konzept (Checkliste) statt einer
/// zweiten Teilziel-Tabelle.
/// </summary>
public sealed class Goal : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid? MeasureId { get; set; }

    [Classified(DataSensitivity.Sensitive)]
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Not nullable, so an unset value stays at the default DateOnly.
    /// </summary>
    public DateOnly StartDate { get; set; }

    [Classified(DataSensitivity.HighlySensitive)]
    public string? Description { get; set; }

    public DateOnly? TargetDate { get; set; }

    public GoalStatus Status { get; set; }
    public int SortOrder { get; set; }

    /// <summary>
    /// Das Vorgänger-Ziel, das dieses Ziel fortschreibt. Null bei jeder Erstvereinbarung.
    /// </summary>
    public Guid? PredecessorGoalId
    {
        get;
        set;
    }

    /// <summary>
    /// Die Überprüfung, aus der dieses Ziel hervorging; null bei jedem Ziel außerhalb einer Überprüfung.
    /// </summary>
    public Guid? ReviewId
    {
        get;
        set;
    }
    /// <summary>
    /// Kept separately from Status; nothing here ties the two together.
    /// </summary>
    public DateOnly? AchievedDate { get; set; }
}
