namespace GalneRen.Core.Abstractions;

/// <summary>
/// Shares exported files through the platform share sheet.
/// </summary>
public interface IShareService
{
    /// <summary>
    /// Shares one exported file via the platform share sheet.
    /// </summary>
    Task ShareFileAsync(ExportFile file, string dialogTitle, CancellationToken ct = default);

    /// <summary>Shares a finished backup artifact.</summary>
    Task ShareBackupAsync(
        BackupArtifact backup,
        string dialogTitle,
        CancellationToken ct = default);
}
