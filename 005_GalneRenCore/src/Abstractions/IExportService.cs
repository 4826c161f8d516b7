/*
 * Produces ExportFile results for documentation, plain-text reports, work-summary and trip CSVs,
 * and a full data export.
 */
namespace GalneRen.Core.Abstractions;

public interface IExportService
{
    Task<ExportFile> ExportDocumentationAsync(Guid documentationId, DocumentExportFormat format, CancellationToken ct = default);
    Task<string> GetDocumentationTextAsync(Guid documentationId, CancellationToken ct = default);
    /// <summary>
    /// The only synchronous member, and it takes the title and text directly rather than an id of
    /// stored data.
    /// </summary>
    ExportFile BuildTextReport(string title, string text, DocumentExportFormat format);
    Task<ExportFile> ExportWorkSummaryCsvAsync(DateOnly start, DateOnly end, Guid? caseId, CancellationToken ct = default);
    Task<ExportFile> ExportTripsCsvAsync(DateOnly start, DateOnly end, Guid? caseId, CancellationToken ct = default);
    Task<ExportFile> ExportFullDataAsync(DocumentExportFormat format, CancellationToken ct = default);
}
