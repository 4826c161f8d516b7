using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Kostenträger-Baustein einer Rechnung, Teil 1: die Maßnahme.
/// </summary>
public sealed record InvoiceDraftMeasure(
    Guid Id,
    string Name,
    string LegalBasis,
    string CostBearerName,
    DateOnly? StartDate = null,
    DateOnly? EndDate = null,
    int EntryCount = 0,
    int TotalMinutes = 0,
    decimal TotalUnits = 0,
    decimal? TotalAmount = null,
    string? Currency = null);

/// <summary>
/// Kostenträger-Baustein einer Rechnung, Teil 2: der Adressat.
/// </summary>
/// <remarks>
/// Alle Nichtnull-Preise teilen einen Währungscode, sonst bleibt der
/// Währungsschlüssel leer und <see cref="MixedCurrencies"/> ist gesetzt.
/// </remarks>
public sealed class InvoiceDraftRecipient
{
    /// <summary>
    /// Rechnungsempfänger dieses Bausteins.
    /// </summary>
    public required string RecipientName { get; init; }

    /// <summary>
    /// <c>Id</c> des Kostenträgers; <c>null</c>, wenn keiner zugeordnet ist.
    /// </summary>
    public required Guid? CostBearerId { get; init; }

    /// <summary>
    /// Maßnahme oder Maßnahmenbereich, nicht die auslösende Leistung.
    /// </summary>
    public required string MeasureName { get; init; }

    /// <summary>
    /// Die Kostenzusage als ganzer Satz — nie eine abgeschnittene
    /// Kombination.
    /// </summary>
    public required string LegalBasis { get; init; }

    /// <summary>
    /// Die Maßnahmen dieses Kostenträgers.
    /// </summary>
    public required IReadOnlyList<InvoiceDraftMeasure> Measures { get; init; }

    /// <summary>
    /// The line items counted for this recipient only; the draft carries its own list in
    /// InvoiceDraft.Lines.
    /// </summary>
    public required IReadOnlyList<InvoiceDraftLine> Lines { get; init; }

    public required int EntryCount { get; init; }

    public required int TotalMinutes { get; init; }

    public required decimal TotalUnits { get; init; }

    /// <summary>
    /// Null when no amount could be formed, which is distinct from a zero total.
    /// </summary>
    public required decimal? TotalAmount { get; init; }

    /// <summary>
    /// Minutes whose rate could not be resolved, kept apart from NonBillableMinutes, which have no
    /// price.
    /// </summary>
    public required int UnresolvedMinutes { get; init; }

    /// <summary>Minuten ohne Preis.</summary>
    public required int NonBillableMinutes { get; init; }

    /// <summary>
    /// ISO-Code der Sätze; leer, wenn die Währungen auseinanderlaufen.
    /// </summary>
    public string? Currency { get; init; }

    /// <summary>
    /// Set when the priced lines of this recipient use more than one currency code; Currency then
    /// stays empty.
    /// </summary>
    public bool MixedCurrencies { get; init; }

    public string? Note { get; init; }

    /// <summary>
    /// One total per currency, so a recipient with mixed currencies still keeps its amounts apart;
    /// defaults to empty, never null.
    /// </summary>
    public IReadOnlyList<InvoiceDraftCurrencyTotal> Totals { get; init; } =
        Array.Empty<InvoiceDraftCurrencyTotal>();
}

/// <summary>
/// Der Entwurf einer Begleit-Rechnung. Der <b>Vorspann</b> trägt die
/// gemeinsamen Achsen; die <b>Kostenträger-Bausteine</b>
/// (<see cref="Recipients"/>) die jeweils gezählte Leistung.
/// </summary>
public sealed class InvoiceDraft
{
    public required string RecipientName { get; init; }

    public required string CaseAlias { get; init; }

    public required string CaseReference { get; init; }

    public required string MeasureName { get; init; }

    /// <summary>
    /// Die Rechtsgrundlage ist der <b>ganze</b> Satz der Kostenzusage — nie
    /// eine abgeschnittene Kombination.
    /// </summary>
    public required string LegalBasis { get; init; }

    public required string ProviderName { get; init; }

    public required string WorkerName { get; init; }

    public required string PeriodKey { get; init; }

    public required string PeriodLabel { get; init; }

    /// <summary>
    /// ISO-Code der Sätze, ein Code, kein Lauftext.
    /// </summary>
    public required string Currency { get; init; }

    public required IReadOnlyList<InvoiceDraftLine> Lines { get; init; }

    public required int TotalMinutes { get; init; }

    public required decimal TotalUnits { get; init; }

    /// <summary>
    /// Null when no amount is given; read together with AmountsIncluded.
    /// </summary>
    public required decimal? TotalAmount { get; init; }

    public required bool AmountsIncluded { get; init; }

    /// <summary>
    /// Hash des zugrunde liegenden Berichts.
    /// </summary>
    public required string ReportHash { get; init; }

    /// <summary>
    /// Ob der Bericht abgeschlossen ist.
    /// </summary>
    public required bool ReportClosed { get; init; }

    /// <summary>
    /// Einträge ohne Unterschrift; die Rechnung zählt sie nur mit.
    /// </summary>
    public required int UnsignedEntries { get; init; }

    /// <summary>
    /// Counted across all recipients of the draft.
    /// </summary>
    public required int UnresolvedMinutes { get; init; }

    public required int NonBillableMinutes { get; init; }

    /// <summary>
    /// Set when amounts across the draft fall into more than one currency; Totals then holds one
    /// entry per currency.
    /// </summary>
    public bool MixedCurrencies { get; init; }

    /// <summary>
    /// Whether prices are frozen for this draft; PricingNote may carry the matching text.
    /// </summary>
    public bool PricingFrozen { get; init; }

    public bool RecipientsFrozen { get; init; }

    public string? PricingNote { get; init; }

    /// <summary>Anzahl der Rechnungsempfänger.</summary>
    public int RecipientCount => Recipients.Count;

    public string? Note { get; init; }

    /// <summary>
    /// Defaults to empty, so callers can iterate without a null check.
    /// </summary>
    public IReadOnlyList<InvoiceDraftCurrencyTotal> Totals { get; init; } =
        Array.Empty<InvoiceDraftCurrencyTotal>();

    /// <summary>
    /// Die Kostenträger-Bausteine des Entwurfs, je Rechnungsempfänger.
    /// </summary>
    public IReadOnlyList<InvoiceDraftRecipient> Recipients { get; init; } =
        Array.Empty<InvoiceDraftRecipient>();
}
