using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// One line of an invoice running total, derived from work-time entries and
/// rate items.
/// </summary>
public sealed record InvoiceDraftLine(
    Guid? RateItemId,
    Guid? ActivityTypeId,
    string Label,
    int Minutes,
    int EntryCount,
    BillingUnit Unit,
    decimal Units,
    decimal? UnitPrice,
    decimal? Amount,
    bool IsBillable,
    string? RateItemName = null,
    bool? RateItemActive = null,
    InvoicePricingSource PricingSource = InvoicePricingSource.None,
    string? Currency = null);
