using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Builds the locale-neutral report models from stored entities.
/// </summary>
public interface IExportDocumentBuilder
{
    /// <summary>
    /// Documentation as a locale-neutral report document.
    /// </summary>
    Task<DocumentModel> BuildDocumentationAsync(Guid documentationId, CancellationToken ct = default);

    /// <summary>
    /// Analysis of a date range for the period report.
    /// </summary>
    Task<PeriodReportPreview> AnalyzePeriodAsync(
        Guid caseId,
        DateOnly from,
        DateOnly to,
        CancellationToken ct = default);

    /// <summary>
    /// Period report for a case and date range.
    /// </summary>
    Task<DocumentModel> BuildPeriodReportAsync(
        Guid caseId,
        DateOnly from,
        DateOnly to,
        PeriodSelection selection,
        string documentTypeId,
        CancellationToken ct = default);

    /// <summary>
    /// Case overview.
    /// </summary>
    Task<DocumentModel> BuildCaseOverviewAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>
    /// Case timeline.
    /// </summary>
    Task<DocumentModel> BuildCaseTimelineAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>Work-hours table; one case or all cases in range.</summary>
    Task<DocumentModel> BuildServiceHoursAsync(DateOnly from, DateOnly to, Guid? caseId, CancellationToken ct = default);

    /// <summary>
    /// Service record for one case and period. <paramref name="measureId"/> optionally
    /// restricts the report to one assigned measure.
    /// </summary>
    Task<DocumentModel> BuildServiceRecordAsync(
        Guid caseId,
        DateOnly periodStart,
        DateOnly periodEnd,
        Guid? measureId,
        bool includeAmounts,
        CancellationToken ct = default);

    /// <summary>Mileage statement; one case or all cases in range.</summary>
    Task<DocumentModel> BuildMileageAsync(DateOnly from, DateOnly to, Guid? caseId, CancellationToken ct = default);

    /// <summary>
    /// Full case file package as component files.
    /// </summary>
    Task<IReadOnlyList<PackagedFileModel>> BuildFullCaseFileAsync(Guid caseId, CancellationToken ct = default);

    /// <summary>
    /// Structured activity report for one case and period.
    /// </summary>
    Task<GalneRen.Core.Services.Reporting.ActivityReport> BuildActivityReportAsync(
        GalneRen.Core.Services.Reporting.ActivityReportRequest request,
        CancellationToken ct = default);

    /// <summary>
    /// The activity record document built from <see cref="BuildActivityReportAsync"/>.
    /// </summary>
    Task<GalneRen.Core.Domain.Export.DocumentModel> BuildActivityRecordAsync(
        GalneRen.Core.Services.Reporting.ActivityReportRequest request,
        bool treatAsFinal = false,
        CancellationToken ct = default);
}
