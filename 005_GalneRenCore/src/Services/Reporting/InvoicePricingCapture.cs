namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// The pricing data captured with a stored invoice: the frozen rate versions
/// and the entries that were left without an applicable rate.
/// </summary>
public sealed record InvoicePricingCapture(
    IReadOnlyList<ActivityReportSnapshotRate> Rates,
    IReadOnlyList<Guid> UnpricedEntryIds);
