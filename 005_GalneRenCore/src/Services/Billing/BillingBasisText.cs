using System.Globalization;

using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// The one way a client's billing basis is said in words — in the client dialog and in the billing
/// overview alike, so the two can never describe it differently.
/// </summary>
public static class BillingBasisText
{
    /// <summary>The basis as a short phrase; an empty string when nothing is set.
    /// <paramref name="rounding"/> names a stored <see cref="RoundingRuleKind"/> for display, and
    /// <paramref name="taxMode"/> an e-invoice tax mode. Neither belongs to
    /// <see cref="BillingBasis"/> itself, which is about calculation, not UI text.</summary>
    public static string Describe(BillingBasis basis, Func<string, string> text,
        Func<RoundingRuleKind, string> rounding, Func<EInvoiceTaxMode, string> taxMode,
        CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(basis);
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(rounding);
        ArgumentNullException.ThrowIfNull(taxMode);
        ArgumentNullException.ThrowIfNull(culture);

        var parts = new List<string>();
        if (basis.HourlyRate is { } hourly)
            parts.Add(string.Format(culture, text("Billing_BasisHourlyFormat"),
                hourly.ToString("N2", culture) + " €"));
        // Uses the effective increment and rule rather than the stored ones. A zero or negative
        // increment means no rounding, so both the increment and its rule are left out.
        if (basis.EffectiveIncrementMinutes > 0)
            parts.Add(string.Format(culture, text("Billing_BasisIncrementFormat"),
                basis.EffectiveIncrementMinutes, rounding(basis.EffectiveRoundingRule)));
        // The kilometer rate is formatted like the hourly rate, with two decimals in the given
        // culture and a euro suffix. For example, 0.3 in de-DE gives "0,30 €".
        if (basis.KilometerRate is { } km)
            parts.Add(string.Format(culture, text("Billing_BasisKilometerFormat"),
                km.ToString("N2", culture) + " €"));
        // The travel percent goes into the format as a raw number, so the resource text supplies
        // any percent sign.
        if (basis.TravelTimePercent is { } travel)
            parts.Add(string.Format(culture, text("Billing_BasisTravelFormat"), travel));
        // Only shown where set.
        if (basis.TaxMode is { } mode)
            parts.Add(taxMode(mode));

        // Phrases keep a fixed order: hourly, increment, kilometer, travel, tax. With no parts the
        // result is an empty string.
        return string.Join(" · ", parts);
    }
}
