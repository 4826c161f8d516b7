using System.Linq;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Der Datensatz des Rechnungsstellers – woher er auch kommt: in den Einstellungen erfasst
/// (ohne Server) oder vom Arbeitgeber für alle Mitglieder vorgegeben (mit Server).
/// </summary>
public sealed record InvoiceIssuer
{
    /// <summary>Ein leerer Rechnungssteller zur weiteren Wertzuweisung.</summary>
    public InvoiceIssuer()
    {
    }

    /// <summary>
    /// Name defaults to empty rather than null, so Summary and ToSellerParty never see a null
    /// company name; Resolve treats a blank Name from the employer as not configured.
    /// </summary>
    [Classified(DataSensitivity.Operational)]
    public string Name { get; init; } = string.Empty;

    [Classified(DataSensitivity.Operational)]
    public string? ContactName { get; init; }

    [Classified(DataSensitivity.Operational)]
    public string? Street { get; init; }

    [Classified(DataSensitivity.Operational)]
    public string? HouseNumber { get; init; }

    [Classified(DataSensitivity.Operational)]
    public string? PostalCode { get; init; }

    [Classified(DataSensitivity.Operational)]
    public string? City { get; init; }

    /// <summary>
    /// CountryCode starts as "DE", but an init can still set it blank, which is why ToSellerParty
    /// checks it again.
    /// </summary>
    [Classified(DataSensitivity.PublicConfig)]
    public string CountryCode { get; init; } = "DE";

    [Classified(DataSensitivity.Operational)]
    public string? Phone { get; init; }

    [Classified(DataSensitivity.Operational)]
    public string? Email { get; init; }

    /// <summary>
    /// Tax number, VAT ID and IBAN are the only fields marked Sensitive; the other contact and bank
    /// fields stay Operational.
    /// </summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? TaxNumber { get; init; }

    [Classified(DataSensitivity.Sensitive)]
    public string? VatId { get; init; }

    [Classified(DataSensitivity.Sensitive)]
    public string? Iban { get; init; }

    [Classified(DataSensitivity.Operational)]
    public string? Bic { get; init; }

    [Classified(DataSensitivity.Operational)]
    public string? AccountHolder { get; init; }

    [Classified(DataSensitivity.Operational)]
    public string? NumberPrefix { get; init; }

    /// <summary>
    /// PaymentDays defaults to 30 only here; FromSettings always overwrites it with
    /// InvoicePaymentDays, even when that is zero.
    /// </summary>
    public int PaymentDays { get; init; } = 30;

    public DateTimeOffset? UpdatedAt { get; init; }

    /// <summary>Die Anschrift in einer Zeile, für die Feldbindung des Rechnungspdfs.</summary>
    public string AddressLine()
        => new Address { Street = Street, HouseNumber = HouseNumber, PostalCode = PostalCode,
            City = City, CountryCode = CountryCode }.ToSingleLine();

    /// <summary>
    /// Der feste Text des Rechnungskopfes: Firma, Anschrift, E-Mail – leere Zeilen entfallen.
    /// </summary>
    public string Summary() => string.Join("\n",
        new[] { Name, AddressLine(), Email }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>
    /// Der Rechnungssteller als <see cref="EInvoiceParty"/> des Verkäufers. Ein fehlender
    /// Ländercode wird zu "DE".
    /// </summary>
    /// <param name="fallbackContactName">Der Verkäuferkontakt, wenn der Rechnungssteller
    /// keinen eigenen nennt.</param>
    public EInvoiceParty ToSellerParty(string? fallbackContactName) => new()
    {
        Name = Name,
        Street = string.Join(" ", new[] { Street, HouseNumber }.Where(x => !string.IsNullOrWhiteSpace(x))),
        PostalCode = PostalCode,
        City = City,
        CountryCode = string.IsNullOrWhiteSpace(CountryCode) ? "DE" : CountryCode,
        ContactName = ContactName ?? fallbackContactName,
        Phone = Phone,
        Email = Email,
        TaxNumber = TaxNumber,
        VatId = VatId
    };

    /// <summary>
    /// Der Rechnungssteller aus den eigenen Einstellungen des Arbeitsbereichs.
    /// </summary>
    public static InvoiceIssuer FromSettings(WorkspaceSettings settings)
    {
        // Throws on null settings, but a null InvoiceAddress is allowed and leaves every address
        // field null.
        ArgumentNullException.ThrowIfNull(settings);
        // With no address, a?.CountryCode is null and CountryCode falls back to "DE", so the
        // default survives even without an address.
        var a = settings.InvoiceAddress;
        return new InvoiceIssuer
        {
            Name = settings.ProviderName ?? string.Empty,
            ContactName = settings.InvoiceContactName,
            Street = a?.Street,
            HouseNumber = a?.HouseNumber,
            PostalCode = a?.PostalCode,
            City = a?.City,
            CountryCode = string.IsNullOrWhiteSpace(a?.CountryCode) ? "DE" : a.CountryCode,
            Phone = settings.InvoicePhone,
            Email = settings.InvoiceEmail,
            TaxNumber = settings.InvoiceTaxNumber,
            VatId = settings.InvoiceVatId,
            Iban = settings.InvoiceIban,
            Bic = settings.InvoiceBic,
            AccountHolder = settings.InvoiceAccountHolder,
            NumberPrefix = settings.InvoiceNumberPrefix,
            PaymentDays = settings.InvoicePaymentDays
        };
    }
}
