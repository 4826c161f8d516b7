using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Ergebnis der Satzauflösung einer Leistung: der gefundene Satz und ob er
/// fest zugeordnet ist.
/// </summary>
public sealed record InvoiceRateMatch(
    ActivityReportSnapshotRate? Rate,
    bool Pinned);
