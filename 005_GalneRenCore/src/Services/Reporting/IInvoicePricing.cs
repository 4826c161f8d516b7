namespace GalneRen.Core.Services.Reporting;

/// <summary>Resolves the rate that applies to a report entry.</summary>
public interface IInvoicePricing
{
    /// <summary>
    /// When true, rates are fixed and Resolve returns the frozen match.
    /// </summary>
    bool Frozen { get; }

    InvoiceRateMatch Resolve(ActivityReportEntry entry, Guid? effectiveMeasureId);
}
