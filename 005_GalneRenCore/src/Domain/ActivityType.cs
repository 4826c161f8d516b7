namespace GalneRen.Core.Domain;

/// <summary>
/// One entry of the activity-type catalogue. System types are built in; user rows let
/// counselling agencies add their own categories.
/// </summary>
public sealed class ActivityType : EntityBase
{
    /// <summary>
    /// Stable technical code, independent of the display name and of the locale.
    /// </summary>
    public string TechnicalCode { get; set; } = string.Empty;

    /// <summary>True for the built-in types.</summary>
    public bool IsSystemType { get; set; }

    /// <summary>Human-readable display name.</summary>
    [Classified(DataSensitivity.Operational)]
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>Where the type may be used: worker activities, case activities, or both.</summary>
    public ActivityScope Scope { get; set; } = ActivityScope.Either;

    /// <summary>
    /// These are defaults for new activities of this type, not constraints enforced here.
    /// </summary>
    public bool DefaultRequiresCase { get; set; }
    public bool DefaultRequiresMeasure { get; set; }
    public string? Category { get; set; }

    /// <summary>
    /// Inactive types stay in the catalogue so that existing references still resolve.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Separate from TechnicalCode; both may be set independently.
    /// </summary>
    public string? Code { get; set; }
    public Guid? ServerId { get; set; }
    public int SortOrder { get; set; }
}
