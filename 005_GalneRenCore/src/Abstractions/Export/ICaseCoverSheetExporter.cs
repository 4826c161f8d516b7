using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Export of the case folder cover sheet, reachable from the case detail page.
/// </summary>
public interface ICaseCoverSheetExporter
{
    /// <summary>Structured preview data.</summary>
    Task<CaseCoverSheet> CollectAsync(
        Guid caseId,
        CaseCoverSheetOptions options,
        CancellationToken ct = default);

    /// <summary>Locale-neutral document model of the cover sheet.</summary>
    Task<DocumentModel> BuildAsync(
        Guid caseId,
        CaseCoverSheetOptions options,
        CancellationToken ct = default);

    /// <summary>Exports the cover sheet.</summary>
    Task<CaseCoverSheetExportResult> ExportAsync(
        Guid caseId,
        CaseCoverSheetOptions options,
        CancellationToken ct = default);
}
