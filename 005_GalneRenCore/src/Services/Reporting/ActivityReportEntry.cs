using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Eine Zeile im Zeitnachweis (Monatsliste bzw. Buchungsbeleg): Datum, Zeitraum, Tätigkeit,
/// Beschreibung, Kontakt, Fall, Mitarbeitende, Signatur sowie Leistungstyp und Abrechnungsstatus.
/// </summary>
/// <param name="RateItemId">Zugeordneter Leistungstyp; null, solange noch keiner gewählt ist.</param>
/// <param name="BillingStatus">Abrechnungsstatus der Zeit; standardmässig nicht ausgewertet.</param>
/// <param name="SignatureId">Aktuell gespeicherte Eltern-Signatur, falls vorhanden; null solange keine Signatur vorliegt.</param>
public sealed record ActivityReportEntry(
    Guid Id,
    DateOnly Date,
    TimeOnly? Start,
    TimeOnly? End,
    int Minutes,
    string ActivityName,
    string Description,
    ContactMode ContactMode,
    SignatureState SignatureState,
    Guid? CaseId,
    string? CaseLabel,
    Guid? WorkerId,
    string? WorkerName,
    Guid? ActivityTypeId,
    Guid? MeasureId,
    bool IsLocked,
    Guid? RateItemId = null,
    BillingStatus BillingStatus = BillingStatus.NotEvaluated,
    Guid? SignatureId = null)
{
    /// <summary>
    /// Text shown for the line: the description when it has non-whitespace content, otherwise the
    /// activity name. A description of only spaces counts as missing. A null activity name yields
    /// an empty string, never null.
    /// </summary>
    public string DisplayText => string.IsNullOrWhiteSpace(Description) ? ActivityName ?? string.Empty : Description;
}
