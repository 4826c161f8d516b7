/*
 * Holds the label texts an invoice draft carries, so the draft stores its wording instead of
 * having the export translate it later. Default reads nine texts from CoreStrings once, when the
 * property is read, and leaves the three basis labels null; the Label properties below then fill
 * those from CoreStrings.
 */
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Beschriftungen, die der Core in einem <see cref="InvoiceDraft"/> festhält,
/// statt sie erst beim Export zu übersetzen.
/// </summary>
public sealed record InvoiceDraftLabels(
    string NonBillable,
    string WithoutRateItem,
    string WithoutRateItemFormat,
    string MultipleRecipientsFormat,
    string MixedCurrencies,
    string PricingFrozen,
    string PricingNotFrozen,
    string RecipientsFrozen,
    string RecipientsNotFrozen,
    string? BasisHourly = null,
    string? BasisTravel = null,
    string? BasisKilometer = null)
{
    /// <summary>Standardfassung aus den lokalisierten Core-Texten.</summary>
    public static InvoiceDraftLabels Default => new(
        CoreStrings.Get("Invoice_NonBillable"),
        CoreStrings.Get("Invoice_WithoutRateItem"),
        CoreStrings.Get("Invoice_WithoutRateItemFormat"),
        CoreStrings.Get("Invoice_MultipleRecipients"),
        CoreStrings.Get("Invoice_MixedCurrencies"),
        CoreStrings.Get("Invoice_PricingFrozen"),
        CoreStrings.Get("Invoice_PricingNotFrozen"),
        CoreStrings.Get("Invoice_RecipientsFrozen"),
        CoreStrings.Get("Invoice_RecipientsNotFrozen"));

    /// <summary>
    /// A null BasisHourly, as in Default, means a CoreStrings lookup on every read; any non-null
    /// value, even an empty string, is returned unchanged.
    /// </summary>
    public string BasisHourlyLabel => BasisHourly ?? CoreStrings.Get("Invoice_BasisHourly");

    /// <summary>
    /// Same fallback as the hourly label, for the travel basis.
    /// </summary>
    public string BasisTravelLabel => BasisTravel ?? CoreStrings.Get("Invoice_BasisTravel");

    /// <summary>
    /// Same fallback as the hourly label, for the kilometer basis.
    /// </summary>
    public string BasisKilometerLabel => BasisKilometer ?? CoreStrings.Get("Invoice_BasisKilometer");
}
