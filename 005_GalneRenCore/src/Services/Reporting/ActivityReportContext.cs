using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Reportkopf-Daten für den Zeitnachweis: Fall (Alias), Aktenzeichen, Mitarbeitende,
/// Sachbearbeitung, Träger, bewilligtes Stundenkontingent und Fallzeitraum.
/// Nicht zugeordnete Werte bleiben null/Empty.
/// </summary>
public sealed record ActivityReportContext(
    string? CaseAlias,
    string? FileNumber,
    string? WorkerName,
    string? CaseworkerName,
    string? ProviderName,
    int? ApprovedMinutes,
    QuotaPeriod QuotaPeriod,
    DateOnly? CaseStart,
    DateOnly? CaseEnd)
{
    /// <summary>
    /// Shared instance for a header with nothing assigned: every optional field is null and the
    /// quota period falls back to QuotaPeriod.Total. Records compare by value, so any context built
    /// with the same values equals Empty.
    /// </summary>
    public static ActivityReportContext Empty { get; } = new(null, null, null, null, null, null, QuotaPeriod.Total, null, null);
}
