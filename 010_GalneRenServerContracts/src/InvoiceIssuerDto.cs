namespace GalneRen.Server.Contracts;

/// <summary>
/// Issuer (sender) details for the aggregated invoice document: identity,
/// address, bank and tax details plus the number series.
/// </summary>
public sealed record InvoiceIssuerDto
{
    public required string Name { get; init; }
    public string? ContactName { get; init; }
    public string? Street { get; init; }
    public string? HouseNumber { get; init; }
    public string? PostalCode { get; init; }
    public string? City { get; init; }
    /// <summary>
    /// Defaults to "DE" when omitted, so an absent country is never null.
    /// </summary>
    public string CountryCode { get; init; } = "DE";
    public string? Phone { get; init; }
    public string? Email { get; init; }
    public string? TaxNumber { get; init; }
    public string? VatId { get; init; }
    public string? Iban { get; init; }
    public string? Bic { get; init; }
    public string? AccountHolder { get; init; }
    /// <summary>
    /// Optional; invoice numbers may carry no prefix.
    /// </summary>
    public string? NumberPrefix { get; init; }
    /// <summary>
    /// Defaults to 30 days when not supplied.
    /// </summary>
    public int PaymentDays { get; init; } = 30;
    public DateTimeOffset UpdatedAt { get; init; }
}

/// <summary>Issuer endpoint response.</summary>
public sealed record InvoiceIssuerResponse
{
    /// <summary>
    /// When false, Issuer and NumberSeries may be null; check this before reading them.
    /// </summary>
    public bool Configured { get; init; }
    public InvoiceIssuerDto? Issuer { get; init; }
    /// <summary>
    /// Nullable because no number series exists until an issuer is configured.
    /// </summary>
    public int? NumberSeries { get; init; }
}
