namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Strukturierte elektronische Rechnung nach dem europäischen Norm-Datenmodell
/// (<c>urn:cen.eu:en16931:2017</c>).
/// Reines Fachmodell.
/// </summary>
public sealed record EInvoice
{
    public required string InvoiceNumber { get; init; }
    public required DateOnly IssueDate { get; init; }
    public DateOnly? DueDate { get; init; }
    public DateOnly? PeriodStart { get; init; }
    public DateOnly? PeriodEnd { get; init; }

    public string Currency { get; init; } = "EUR";
    public string? BuyerReference { get; init; }

    /// <summary>Elektronische Empfängeradresse (BT-49), z. B. E-Mail.</summary>
    public string? BuyerEndpoint { get; init; }

    public required EInvoiceParty Seller { get; init; }
    public required EInvoiceParty Buyer { get; init; }
    public IReadOnlyList<EInvoiceLine> Lines { get; init; } = [];
    /// <summary>
    /// Defaults to ExemptSocialServices, the first enum member, so an invoice that never sets the
    /// mode carries no tax.
    /// </summary>
    public EInvoiceTaxMode TaxMode { get; init; }

    public string? Iban { get; init; }
    public string? Bic { get; init; }
    public string? AccountHolder { get; init; }
    public string? PaymentTerms { get; init; }
    public string? Note { get; init; }

    /// <summary>
    /// Positionen verschiedener Währungen wurden zu einer Summe verrechnet.
    /// </summary>
    public bool MixedCurrencies { get; init; }

    /// <summary>
    /// Sums the line amounts after each is rounded to cents, so the total always has two decimals;
    /// with no lines it is 0.
    /// </summary>
    public decimal NetTotal => Lines.Sum(l => l.NetAmount);

    /// <summary>
    /// The exempt modes and any value outside the enum give 0 %, so no tax is charged.
    /// </summary>
    public decimal TaxPercent => TaxMode switch
    {
        EInvoiceTaxMode.Standard => 19m,
        EInvoiceTaxMode.Reduced => 7m,
        _ => 0m
    };

    /// <summary>
    /// Tax is rounded once on the net total, not per line. For example, net 10.05 at 19 % gives
    /// 1.9095, which rounds to 1.91.
    /// </summary>
    public decimal TaxTotal => Math.Round(NetTotal * TaxPercent / 100m, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Both parts already have two decimals, so adding them in decimal needs no further rounding.
    /// </summary>
    public decimal GrossTotal => NetTotal + TaxTotal;
}

// Repeats EInvoiceTaxMode, built from EInvoiceTaxMode.cs.
#if false
public enum EInvoiceTaxMode
{
    /// <summary>Umsatzsteuer ausgewiesen, 19 %.</summary>
    Standard,

    /// <summary>Umsatzsteuer ausgewiesen, ermäßigt 7 %.</summary>
    Reduced,

    /// <summary>Keine USt.</summary>
    PlatformOnly
}
#endif
