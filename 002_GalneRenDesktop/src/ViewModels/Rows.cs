/*
 * Immutable display rows for the task, media, audio, documentation and measure lists, holding
 * mostly preformatted strings plus a thumbnail bitmap and flags.
 */
using Avalonia.Media.Imaging;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// IsOverdue defaults to false when a caller omits it.
/// </summary>
public sealed record DetailTaskRow(Guid Id, string Title, string Due, string Priority, bool IsDone, bool IsOverdue = false);

public sealed record MediaRow(Guid Id, string Title, string KindLabel, string Path, bool IsPhoto, Bitmap Thumb, string Date, string Size);

public sealed record AudioRow(Guid Id, string Title, string Path, string Meta, string Transcript);

public sealed record DocumentationRow(Guid Id, string Title, string TypeLabel, string Date);

public sealed record MeasureCard(Guid Id, string Name, string LegalBasis, string Status, string DateRange, string CostBearer, string ServiceProvider)
{
    /// <summary>
    /// Each Has flag is false for null, empty or whitespace-only text, such as "  ".
    /// </summary>
    public bool HasLegalBasis => !string.IsNullOrWhiteSpace(LegalBasis);
    public bool HasDateRange => !string.IsNullOrWhiteSpace(DateRange);
    public bool HasCostBearer => !string.IsNullOrWhiteSpace(CostBearer);
    public bool HasServiceProvider => !string.IsNullOrWhiteSpace(ServiceProvider);
}
