namespace GalneRen.Core.Services.Billing;

/// <summary>
/// One buyer plus the invoice lines they owe.
/// </summary>
public sealed record EInvoiceRecipient(
    string Name,
    IReadOnlyList<EInvoiceLine> Lines,
    string Currency,
    bool MixedCurrencies)
{
    /// <summary>
    /// Sums NetAmount across all lines regardless of currency; empty Lines gives zero.
    /// </summary>
    public decimal NetTotal => Lines.Sum(l => l.NetAmount);
}
