namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Verkäufer oder Käufer einer elektronischen Rechnung.
/// </summary>
public sealed record EInvoiceParty
{
    /// <summary>
    /// Empty rather than null, so a party without a name is still written out as an empty value.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public string? Street { get; init; }
    public string? PostalCode { get; init; }
    public string? City { get; init; }
    /// <summary>
    /// Defaults to DE when a party gives no country.
    /// </summary>
    public string CountryCode { get; init; } = "DE";
    public string? ContactName { get; init; }
    public string? Phone { get; init; }
    public string? Email { get; init; }

    /// <summary>Nationale Steuernummer (BT-32).</summary>
    public string? TaxNumber { get; init; }

    /// <summary>USt-IdNr. (z. B. DE123456789).</summary>
    public string? VatId { get; init; }
}
