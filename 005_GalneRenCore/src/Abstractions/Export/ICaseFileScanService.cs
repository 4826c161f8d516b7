using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Turns scanned pages into one case-file document. Text recognition is optional
/// (<see cref="IsOcrAvailable"/>).
/// </summary>
public interface ICaseFileScanService
{
    /// <summary>
    /// When false, scans are still imported, just without recognized text.
    /// </summary>
    bool IsOcrAvailable { get; }
    IReadOnlyList<CaseFileSection> Sections { get; }

    /// <summary>
    /// Progress may be null; reports then go nowhere.
    /// </summary>
    System.Threading.Tasks.Task<CaseFileScanResult> ImportScanAsync(
        Guid caseId,
        IReadOnlyList<ScannedPage> pages,
        CaseFileScanOptions options,
        System.IProgress<CaseFileScanProgress>? progress = null,
        CancellationToken ct = default);
}
