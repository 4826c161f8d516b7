/*
 * Problems that make an e-invoice invalid, implicitly numbered 0 to 21 in declaration order, so
 * inserting a member mid-list shifts every later value. There is no None member:
 * default(EInvoiceIssue) is InvoiceNumberMissing, so an unset value looks like a real issue.
 */
namespace GalneRen.Core.Services.Billing;

/// <summary>A problem that keeps an e-invoice from being valid.</summary>
public enum EInvoiceIssue
{
    InvoiceNumberMissing,
    BuyerReferenceMissing,
    BuyerNameMissing,
    BuyerAddressIncomplete,
    BuyerEndpointMissing,
    SellerNameMissing,
    SellerAddressIncomplete,
    SellerContactIncomplete,
    SellerTaxIdMissing,
    IbanMissing,
    IbanInvalid,
    NoLines,
    LineWithoutPrice,
    MixedCurrencies,
    AmountMismatch,
    InvoiceNumberInUse,
    SellerEmailInvalid,
    BuyerEndpointInvalid,
    SellerPostalCodeInvalid,
    BuyerPostalCodeInvalid,
    InvoiceNumberNotInSeries,
    InvoiceNumberAlreadyIssued,
}
