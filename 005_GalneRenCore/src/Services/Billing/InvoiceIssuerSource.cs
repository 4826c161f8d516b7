/*
 * Invoice issuer source: Local (0, default) or Organization (1), implicitly numbered.
 */
namespace GalneRen.Core.Services.Billing;

public enum InvoiceIssuerSource
{
    Local,
    Organization,
}
