using System.Collections.Frozen;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Billing;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Input for building a draft invoice from an activity report (cost center
/// via <see cref="ActivityReportEntry.CaseId"/>, client via
/// <see cref="ActivityReport.StudentId"/>).
/// </summary>
/// <remarks>
/// Pure reporting logic: all data comes from the caller — no clock or
/// database access.
/// </remarks>
public sealed class InvoiceDraftInput
{
    /// <summary>
    /// Required activity report. For a stored invoice, the snapshot.
    /// </summary>
    public required ActivityReport Report { get; init; }

    /// <summary>
    /// Rate resolution — live via <see cref="LiveInvoicePricing"/>, or frozen
    /// via <see cref="FrozenInvoicePricing"/> from an
    /// <see cref="InvoicePricingCapture"/>.
    /// </summary>
    public IInvoicePricing? Pricing { get; init; }

    /// <summary>
    /// Required snapshot of all rate items, used when the draft is built
    /// without an explicit <see cref="Basis"/>.
    /// </summary>
    public required IReadOnlyList<ServiceRateItem> RateItems { get; init; }

    /// <summary>
    /// Rate agreements of the catalog; empty list by default.
    /// </summary>
    public IReadOnlyList<RateAgreement> Agreements { get; init; } = [];

    /// <summary>
    /// Available case measures — for calculating the effective measure per
    /// entry when <see cref="Basis"/> is not passed; empty list by default.
    /// </summary>
    public IReadOnlyList<CaseMeasure> Measures { get; init; } = [];

    /// <summary>
    /// Optional map: rate item id → measure id, used together with
    /// <see cref="RateItems"/> when <see cref="Basis"/> is not set.
    /// </summary>
    public IReadOnlyDictionary<Guid, Guid?>? RateItemMeasures { get; init; }

    /// <summary>
    /// Optional activity type name snapshot — description falls back to the
    /// type name.
    /// </summary>
    public IReadOnlyDictionary<Guid, string>? ActivityNames { get; init; }

    /// <summary>
    /// Optional pre-resolved billing basis (request types, measure and
    /// agreement names, rate resolution).
    /// </summary>
    public BillingBasis? Basis { get; init; }

    /// <summary>
    /// Whether amounts are included; <c>false</c> for preview/print.
    /// </summary>
    public bool IncludeAmounts { get; init; }

    /// <summary>Client name fallback if <see cref="ActivityReport.Student"/> is not loaded.</summary>
    public string? DefaultRecipientName { get; init; }

    /// <summary>Measure name fallback.</summary>
    public string? DefaultMeasureName { get; init; }

    /// <summary>Legal-basis line fallback if <see cref="CaseMeasure.LegalBasis"/> is empty.</summary>
    public string? DefaultLegalBasis { get; init; }

    /// <summary>Activity-type ids that count as travel/transport.</summary>
    public IReadOnlySet<Guid>? TravelActivityTypeIds { get; init; }

    /// <summary>Travel trips by distance class and reason.</summary>
    public IReadOnlyList<TripCharge>? TripCharges { get; init; }

    /// <summary>Invoice currency code.</summary>
    public string Currency { get; init; } = "EUR";

    /// <summary>
    /// The invoice labels (invoice type, cost-center labels, section headings,
    /// format tokens). Defaults to <see cref="InvoiceDraftLabels.Default"/>.
    /// </summary>
    public InvoiceDraftLabels Labels { get; init; } = InvoiceDraftLabels.Default;
}
