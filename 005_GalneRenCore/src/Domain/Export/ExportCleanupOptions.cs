namespace GalneRen.Core.Domain.Export;

/// <summary>
/// The eight independent reductions the export dialog renders as
/// checkboxes. Plain flags, no dependencies between them — e.g. suppressing
/// every phone number while still hiding internal notes is legitimate.
/// </summary>
public sealed record ExportCleanupOptions
{
    /// <summary>No reductions.</summary>
    public static readonly ExportCleanupOptions None = new();

    /// <summary>Every reduction on: the default for an export request that names none.</summary>
    public static readonly ExportCleanupOptions Strict = new()
    {
        RemovePhone = true,
        RemoveEmail = true,
        RemoveAddress = true,
        RemoveBirthDate = true,
        ExcludeInternalNotes = true,
        ExcludeAssessment = true,
        ExcludeAttachments = true,
        PseudonymizeNames = true,
    };

    /// <summary>
    /// Each flag is independent; AnyReduction is true as soon as any one of these eight is set.
    /// </summary>
    public bool RemovePhone { get; init; }

    public bool RemoveEmail { get; init; }

    public bool RemoveAddress { get; init; }

    public bool RemoveBirthDate { get; init; }

    public bool ExcludeInternalNotes { get; init; }

    public bool ExcludeAssessment { get; init; }

    public bool ExcludeAttachments { get; init; }

    /// <summary>
    /// PseudonymStyle matters only while this is true; AnyReduction does not read the style, so a
    /// style alone counts as no reduction.
    /// </summary>
    public bool PseudonymizeNames { get; init; }

    /// <summary>How <see cref="PseudonymizeNames"/> replaces the child's name.</summary>
    public PseudonymStyle PseudonymStyle { get; init; }

    /// <summary>
    /// <c>true</c> when at least one reduction is on.
    /// </summary>
    public bool AnyReduction =>
        RemovePhone || RemoveEmail || RemoveAddress || RemoveBirthDate
        || ExcludeInternalNotes || ExcludeAssessment || ExcludeAttachments
        || PseudonymizeNames;
}
