using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Runs export requests and bundles produced files into one archive.
/// </summary>
public interface IDocumentExportService
{
    /// <summary>Runs an export request.</summary>
    Task<ExportResult> ExportAsync(ExportRequest request, CancellationToken ct = default);

    /// <summary>Packages files into one archive, optionally password-encrypted.</summary>
    Task<ExportFile> PackageAsync(
        IReadOnlyList<PackagedFile> files,
        string packageName,
        ExportManifest manifest,
        string? encryptionPassword = null,
        CancellationToken ct = default);
}
