namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// What an AI-assisted activity-report request is about.
/// </summary>
/// <param name="Scope">Whether the report covers a case or a worker.</param>
/// <param name="Period">The span the report covers.</param>
/// <param name="CaseId">The case the report is about, if any.</param>
/// <param name="WorkerId">The worker the report is about, if any.</param>
public sealed record ActivityReportRequest(
    ActivityReportScope Scope,
    ReportPeriod Period,
    Guid? CaseId,
    Guid? WorkerId);
