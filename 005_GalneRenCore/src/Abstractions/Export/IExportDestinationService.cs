namespace GalneRen.Core.Abstractions.Export;

/// <summary>Hands a produced export to a destination — share sheet, save
/// dialog, preview.</summary>
public interface IExportDestinationService
{
    /// <summary>
    /// Stores the file at a destination the user picks.
    /// </summary>
    Task SaveAsync(ExportFile file, CancellationToken ct = default);
    /// <summary>
    /// Several files can be shared in one share sheet call.
    /// </summary>
    Task ShareAsync(IReadOnlyList<ExportFile> files, string dialogTitle, CancellationToken ct = default);
    /// <summary>
    /// Returns whether a preview could be shown.
    /// </summary>
    Task<bool> PreviewAsync(ExportFile file, CancellationToken ct = default);
}
