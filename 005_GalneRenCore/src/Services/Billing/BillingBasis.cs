using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Abrechnungsgrundlage eines Auftrags: optionale Ueberschreibungen der
/// Bemessung. Alle Felder sind optional; ein nicht gesetztes Feld uebernimmt
/// beim Zusammenfuehren mit <see cref="Merge"/> den Wert der Grundebene.
/// </summary>
public sealed record BillingBasis
{
    /// <summary>Stellvertretende Kennung der Stundensatz-Bewertung.</summary>
    public static readonly Guid HourlyRateId =
        new("6f1c2a10-5b7e-4d8a-9c11-0b1b5a5e0001");

    /// <summary>Stellvertretende Kennung der Wegezeit-Bewertung.</summary>
    public static readonly Guid TravelRateId =
        new("6f1c2a10-5b7e-4d8a-9c11-0b1b5a5e0002");

    /// <summary>Stellvertretende Kennung der Kilometer-Bewertung.</summary>
    public static readonly Guid KilometerRateId =
        new("6f1c2a10-5b7e-4d8a-9c11-0b1b5a5e0003");

    /// <summary>
    /// Branchenvoreinstellung: Stundensatz, Viertelstundenraster mit Aufrunden,
    /// Kilometerpreis, voll abrechenbare Wegezeit und steuerfreie Sozialleistungen.
    /// </summary>
    public static BillingBasis IndustryDefault { get; } = new()
    {
        HourlyRate = 65.00m,
        IncrementMinutes = 15,
        RoundingRule = RoundingRuleKind.RoundUpToIncrement,
        KilometerRate = 0.30m,
        TravelTimePercent = 100,
        TaxMode = EInvoiceTaxMode.ExemptSocialServices
    };

    /// <summary>Hoechster zulaessiger Stundensatz in EUR.</summary>
    public const decimal MaxHourlyRate = 1000m;

    /// <summary>Hoechster zulaessiger Kilometerpreis in EUR.</summary>
    public const decimal MaxKilometerRate = 5m;

    /// <summary>Groesstes zulaessiges Minutenraster.</summary>
    public const int MaxIncrementMinutes = 120;

    /// <summary>Stundensatz in EUR, sofern der Vertrag einen festlegt.</summary>
    public decimal? HourlyRate { get; init; }

    /// <summary>Minutenraster, sofern festgelegt.</summary>
    public int? IncrementMinutes { get; init; }

    /// <summary>Rundungsregel der Minuten-Abrechnung, sofern festgelegt.</summary>
    public RoundingRuleKind? RoundingRule { get; init; }

    /// <summary>Kilometerpreis in EUR, sofern der Satz festgelegt ist.</summary>
    public decimal? KilometerRate { get; init; }

    /// <summary>
    /// Anteil der Wegezeit an der Grundleistung, von 0 bis 100 Prozent.
    /// </summary>
    public int? TravelTimePercent { get; init; }

    /// <summary>Steuerregel der E-Rechnung, sofern festgelegt.</summary>
    public EInvoiceTaxMode? TaxMode { get; init; }

    /// <summary>Ob kein einziges Feld gesetzt ist.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsEmpty => HourlyRate == null && IncrementMinutes == null
        && RoundingRule == null && KilometerRate == null
        && TravelTimePercent == null && TaxMode == null;

    /// <summary>
    /// Effektives Raster in Minuten. Fehlt das Raster oder ist es nicht
    /// positiv, ist es 0.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int EffectiveIncrementMinutes => IncrementMinutes is > 0 and var minutes ? minutes : 0;

    /// <summary>
    /// Effektive Rundung fuer diese Grundlage. <see cref="RoundingRule"/> hat immer
    /// Vorrang; ohne eigene Regel wird aufgerundet, wenn ein Raster vorliegt,
    /// sonst exakt gerechnet.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public RoundingRuleKind EffectiveRoundingRule => RoundingRule
        ?? (EffectiveIncrementMinutes > 0
            ? GalneRen.Core.Domain.RoundingRuleKind.RoundUpToIncrement
            : GalneRen.Core.Domain.RoundingRuleKind.Exact);

    /// <summary>Wegezeitanteil als Bruchteil der Grundleistung.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal EffectiveTravelShare => Math.Clamp(TravelTimePercent ?? 100, 0, 100) / 100m;

    /// <summary>
    /// Satz fuer eine Einheit: <c>Hour</c> unmittelbar, <c>Minute</c> ueber den
    /// Stundensatz, <c>Kilometer</c> ueber den Kilometerpreis.
    /// </summary>
    public decimal? PriceFor(BillingUnit unit) => unit switch
    {
        BillingUnit.Hour => HourlyRate,
        BillingUnit.Minute => HourlyRate is {} r
            ? Math.Round(r / 60m, 4, MidpointRounding.AwayFromZero)
            : null,
        BillingUnit.Kilometer => KilometerRate,
        _ => null
    };

    /// <summary>
    /// Stundensatz der Wegezeit: Stundensatz mal Wegezeitanteil, auf zwei
    /// Stellen gerundet.
    /// </summary>
    public decimal? TravelHourlyRate =>
        HourlyRate is { } hourlyRate
            ? Math.Round(
                hourlyRate * EffectiveTravelShare,
                2,
                MidpointRounding.AwayFromZero)
            : null;

    /// <summary>
    /// Minuten einer Grundleistung in Abrechnungsstunden an diesem Vertrag.
    /// </summary>
    public decimal TimeUnits(int minutes) => BillingCalculator.ComputeUnits(
        BillingUnit.Hour,
        minutes,
        decimal.Zero,
        EffectiveRoundingRule,
        EffectiveIncrementMinutes,
        null,
        null);

    /// <summary>
    /// Betrag einer Grundleistung dieser Minuten.
    /// </summary>
    public decimal? TimeAmount(int minutes, bool isTravel)
    {
        // Travel minutes are priced at the hourly rate scaled by the travel share, so 65.00 at 50
        // percent bills 32.50 per hour.
        var rate = isTravel ? TravelHourlyRate : HourlyRate;
        // Minutes pass through the contract's rounding and increment first, so with 15-minute
        // round-up, 50 minutes bill as 1 hour.
        return BillingCalculator.ComputeAmount(TimeUnits(minutes), rate);
    }

    /// <summary>
    /// Betrag der Wegstrecke, <see langword="null"/> ohne positive Strecke.
    /// </summary>
    public decimal? KilometerAmount(decimal kilometers)
    {
        // Zero or negative distances yield no amount rather than a zero line.
        if (kilometers <= 0) return null;
        return BillingCalculator.ComputeAmount(kilometers, KilometerRate);
    }

    /// <summary>
    /// Uebernimmt Raster, Rundung und Satz dieser Grundlage in eine Leistung.
    /// </summary>
    public void ApplyDefaultsTo(GalneRen.Core.Domain.ServiceRateItem item)
    {
        // Only fields that resolve to a value are written; anything else already set on the item
        // is left untouched.
        ArgumentNullException.ThrowIfNull(item);
        // A missing or non-positive increment is never copied, so the item keeps its own
        // increment.
        if (EffectiveIncrementMinutes > 0)
        {
            item.IncrementMinutes = EffectiveIncrementMinutes;
        }
        // Die Rundung wird nur bei eigener Regel oder vorhandenem Raster uebertragen.
        if (RoundingRule != null || EffectiveIncrementMinutes > 0)
        {
            // Without its own rule or an increment the effective rule would be Exact, which would
            // override the item's rounding needlessly.
            item.RoundingRule = EffectiveRoundingRule;
        }
        // Units without a price here, such as an unknown unit or an unset rate, keep the item's
        // existing price.
        if (PriceFor(item.BillingUnit) is { } rate)
        {
            // Minute prices derive from the hourly rate at four places, e.g. 65.00 / 60 = 1.0833.
            item.UnitPrice = rate;
        }
    }

    /// <summary>
    /// Fuehrt zwei Ebenen zusammen: ist ein Feld der bevorzugten Ebene gesetzt, so
    /// gilt es, andernfalls der Wert der Grundebene.
    /// </summary>
    public static BillingBasis Merge(BillingBasis? preferred, BillingBasis? fallback)
    {
        // With no preferred level the fallback is returned as it is, not copied; a new empty basis
        // is returned when both are missing.
        if (preferred == null)
        {
            return fallback ?? new BillingBasis();
        }
        if (fallback == null)
        {
            // The same instance is returned, which is harmless because the record only has init
            // setters.
            return preferred;
        }

        // Fields merge one by one, so a preferred level may set only the rate and inherit
        // increment, rounding and tax mode from the fallback.
        return new BillingBasis
        {
            HourlyRate = preferred.HourlyRate ?? fallback.HourlyRate,
            IncrementMinutes = preferred.IncrementMinutes ?? fallback.IncrementMinutes,
            RoundingRule = preferred.RoundingRule ?? fallback.RoundingRule,
            KilometerRate = preferred.KilometerRate ?? fallback.KilometerRate,
            TravelTimePercent = preferred.TravelTimePercent ?? fallback.TravelTimePercent,
            TaxMode = preferred.TaxMode ?? fallback.TaxMode
        };
    }
}
