/*
 * Invoice pricing sources, implicitly numbered; None at 0 is the default.
 */
namespace GalneRen.Core.Services.Reporting;

public enum InvoicePricingSource
{
    None,
    Resolved,
    Pinned,
    Mixed,
    Basis,
}
