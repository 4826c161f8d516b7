/*
 * E-invoice tax modes, implicitly numbered; ExemptSocialServices at 0 is the default.
 */
namespace GalneRen.Core.Services.Billing;

public enum EInvoiceTaxMode
{
    ExemptSocialServices,
    SmallBusiness,
    Standard,
    Reduced,
}
