/*
 * Checks an EInvoice against XRechnung rules and writes it as UBL 2.1 XML text. Validate runs
 * every check in a fixed order and collects the broken ones. Write builds the document from the
 * same invoice without calling Validate, so it also writes an invoice that breaks rules. Both use
 * BuyerEndpoint to choose the buyer's electronic address. Write formats values through the shared
 * helpers Money, Price, Quantity, Date and NormalizeIban, which use the invariant culture, and
 * Serialize turns the element tree into UTF-8 text with an XML declaration.
 */
namespace GalneRen.Core.Services.Billing;

using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// XRechnung 3.0 rules for an <see cref="EInvoice"/>: the checks a German public-sector recipient
/// applies (Leitweg-ID, contact, IBAN …), the value formats shared by the CII form
/// (<see cref="Zugferd"/>) and the UBL form written by <see cref="Write"/>.
/// </summary>
public static partial class XRechnung
{
    /// <summary>
    /// These two values go unchanged into CustomizationID and ProfileID at the top of every
    /// document that Write produces.
    /// </summary>
    public const string CustomizationId = "urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0";
    public const string ProfileId = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";

    /// <summary>
    /// The root element declares these namespaces with the prefixes ubl, cac and cbc. Cac holds the
    /// nested aggregate elements and Cbc the simple values.
    /// </summary>
    public static readonly XNamespace Ubl = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
    public static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    public static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

    /// <summary>Every rule the invoice breaks, in the order of <see cref="EInvoiceIssue"/>; empty when it is valid.</summary>
    public static IReadOnlyList<EInvoiceIssue> Validate(EInvoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        var issues = new List<EInvoiceIssue>();
        // Each check is evaluated on its own, so one invoice can collect many issues and no failed
        // check stops the ones after it.
        void Check(bool broken, EInvoiceIssue issue)
        {
            if (broken) issues.Add(issue);
        }

        var seller = invoice.Seller;
        var buyer = invoice.Buyer;
        Check(Blank(invoice.InvoiceNumber), EInvoiceIssue.InvoiceNumberMissing);
        Check(Blank(invoice.BuyerReference), EInvoiceIssue.BuyerReferenceMissing);
        Check(Blank(buyer.Name), EInvoiceIssue.BuyerNameMissing);
        Check(Blank(buyer.Street) || Blank(buyer.PostalCode) || Blank(buyer.City), EInvoiceIssue.BuyerAddressIncomplete);
        // This is the same endpoint choice that Write uses. An invoice without a BuyerEndpoint
        // therefore passes when its buyer reference has the Leitweg-ID shape.
        var (_, endpoint) = BuyerEndpoint(invoice);
        Check(endpoint is null, EInvoiceIssue.BuyerEndpointMissing);
        Check(Blank(seller.Name), EInvoiceIssue.SellerNameMissing);
        Check(Blank(seller.Street) || Blank(seller.PostalCode) || Blank(seller.City), EInvoiceIssue.SellerAddressIncomplete);
        // The seller's name stands in for a missing contact name, so while the name is set only a
        // blank phone or e-mail makes the contact incomplete.
        Check(Blank(seller.ContactName ?? seller.Name) || Blank(seller.Phone) || Blank(seller.Email), EInvoiceIssue.SellerContactIncomplete);
        // A VAT ID or a tax number is enough; the issue appears only when both are blank.
        Check(Blank(seller.VatId) && Blank(seller.TaxNumber), EInvoiceIssue.SellerTaxIdMissing);
        Check(Blank(invoice.Iban), EInvoiceIssue.IbanMissing);
        // Only a non-blank IBAN gets the checksum test, so an invoice gets at most one of
        // IbanMissing and IbanInvalid.
        Check(!Blank(invoice.Iban) && !IsValidIban(invoice.Iban), EInvoiceIssue.IbanInvalid);
        Check(invoice.Lines.Count == 0, EInvoiceIssue.NoLines);
        // A zero or negative unit price counts as one issue, however many lines have it.
        Check(invoice.Lines.Any(l => l.UnitPrice <= 0m), EInvoiceIssue.LineWithoutPrice);
        Check(invoice.MixedCurrencies, EInvoiceIssue.MixedCurrencies);
        Check(invoice.Lines.Any(l => !l.MatchesSource), EInvoiceIssue.AmountMismatch);
        Check(!Blank(seller.Email) && !IsValidEmail(seller.Email), EInvoiceIssue.SellerEmailInvalid);
        // An endpoint passes when it is shaped like an e-mail address or a Leitweg-ID. A missing
        // endpoint was already reported above and is not checked again here.
        Check(endpoint is not null && !IsValidEmail(endpoint) && !LooksLikeLeitwegId(endpoint), EInvoiceIssue.BuyerEndpointInvalid);
        // Each party's postal code is judged together with that party's country code by
        // PostalCodes.
        Check(!PostalCodes.IsValid(seller.PostalCode, seller.CountryCode), EInvoiceIssue.SellerPostalCodeInvalid);
        Check(!PostalCodes.IsValid(buyer.PostalCode, buyer.CountryCode), EInvoiceIssue.BuyerPostalCodeInvalid);
        return issues;
    }

    /// <summary>The invoice currency (ISO 4217, upper case); EUR when none is given.</summary>
    public static string DocumentCurrency(EInvoice invoice) =>
        string.IsNullOrWhiteSpace(invoice.Currency) ? "EUR" : invoice.Currency.Trim().ToUpperInvariant();

    /// <summary>UNCL5305 tax category: S (standard or reduced rate) or E (exempt).</summary>
    public static string TaxCategoryCode(EInvoiceTaxMode mode) => IsTaxExempt(mode) ? "E" : "S";

    /// <summary>No tax is shown: social-services exemption or small business.</summary>
    public static bool IsTaxExempt(EInvoiceTaxMode mode) =>
        mode is not (EInvoiceTaxMode.Standard or EInvoiceTaxMode.Reduced);

    /// <summary>The reason printed for an exempt invoice (BT-120).</summary>
    public static string ExemptionReason(EInvoiceTaxMode mode) => mode == EInvoiceTaxMode.SmallBusiness
        ? "Kein Ausweis von Umsatzsteuer, da Kleinunternehmer gemäß § 19 UStG"
        : "Steuerfrei gemäß § 4 Nr. 25 UStG (Leistungen der Kinder- und Jugendhilfe)";

    /// <summary>An amount with exactly two decimals, invariant culture ("1234.50").</summary>
    public static string Money(decimal amount) =>
        Math.Round(amount, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>A unit price with two to four decimals ("57.5" → "57.50", "0.3333" stays).</summary>
    public static string Price(decimal amount) =>
        Math.Round(amount, 4, MidpointRounding.AwayFromZero).ToString("0.00##", CultureInfo.InvariantCulture);

    /// <summary>A quantity with up to four decimals and no trailing zeros ("1.5").</summary>
    public static string Quantity(decimal quantity) =>
        Math.Round(quantity, 4, MidpointRounding.AwayFromZero).ToString("0.####", CultureInfo.InvariantCulture);

    /// <summary>The IBAN without spaces, upper case; empty for none.</summary>
    public static string NormalizeIban(string? iban) =>
        (iban ?? string.Empty).Replace(" ", string.Empty).Trim().ToUpperInvariant();

    /// <summary>Country code, check digits and account part, with the ISO 13616 mod-97 check.</summary>
    public static bool IsValidIban(string? iban)
    {
        // After normalizing, the value must be two letters, two digits and 11 to 30 letters or
        // digits. This also rejects an empty or short string before the slicing below.
        var value = NormalizeIban(iban);
        if (!IbanShape().IsMatch(value)) return false;
        var digits = new StringBuilder();
        // The country code and check digits move to the end, and each letter becomes a two-digit
        // number (A = 10 … Z = 35). A leading "DE" therefore ends up as "1314" after the account
        // part.
        foreach (var c in value[4..] + value[..4])
            digits.Append(char.IsLetter(c) ? (c - 'A' + 10).ToString(CultureInfo.InvariantCulture) : c.ToString());
        // The digit string can be far longer than a long can hold, because it has up to 34
        // characters and each letter doubles in length, so BigInteger parses it. The IBAN is valid
        // when the remainder modulo 97 is 1.
        return BigInteger.Parse(digits.ToString(), CultureInfo.InvariantCulture) % 97 == 1;
    }

    /// <summary>One e-mail address (alias@domain.tld).</summary>
    public static bool IsValidEmail(string? email) =>
        !string.IsNullOrWhiteSpace(email) && EmailShape().IsMatch(email.Trim());

    /// <summary>
    /// The shape of a Leitweg-ID: a coarse address of 2 to 12 digits, an optional fine address
    /// and two check digits, separated by hyphens (e.g. "05315-12345-06").
    /// </summary>
    public static bool LooksLikeLeitwegId(string? value) =>
        !string.IsNullOrWhiteSpace(value) && LeitwegShape().IsMatch(value.Trim());

    /// <summary>
    /// The buyer's electronic address (BT-49) and its scheme: "EM" for an e-mail address, "0204"
    /// for a Leitweg-ID. Without an explicit endpoint a Leitweg-ID buyer reference serves; null
    /// endpoint when there is none.
    /// </summary>
    public static (string Scheme, string? Endpoint) BuyerEndpoint(EInvoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        // An explicit BuyerEndpoint wins whatever its shape. The buyer reference is used only when
        // it has the Leitweg-ID shape; otherwise the endpoint is null.
        var endpoint = !string.IsNullOrWhiteSpace(invoice.BuyerEndpoint)
            ? invoice.BuyerEndpoint.Trim()
            : LooksLikeLeitwegId(invoice.BuyerReference) ? invoice.BuyerReference!.Trim() : null;
        // Any endpoint not shaped like a Leitweg-ID gets the scheme "EM", including a malformed
        // one. A null endpoint also gets "EM", and Write then leaves out EndpointID.
        return (endpoint is not null && LooksLikeLeitwegId(endpoint) ? "0204" : "EM", endpoint);
    }

    /// <summary>The XML text with declaration (UTF-8, indented).</summary>
    public static string Serialize(XElement root)
    {
        ArgumentNullException.ThrowIfNull(root);
        // UTF8Encoding(false) writes no byte-order mark, while the declaration still names UTF-8.
        var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
        using var stream = new MemoryStream();
        // The writer is disposed at the end of this block, so all output is flushed into the
        // stream before ToArray reads it.
        using (var writer = XmlWriter.Create(stream, settings))
        {
            new XDocument(new XDeclaration("1.0", "UTF-8", null), root).Save(writer);
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>The invoice as XRechnung 3.0 in UBL 2.1 syntax.</summary>
    public static string Write(EInvoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        // Currency, tax category code and percent are computed once and reused by the Amount and
        // TaxCategory helpers for every amount and category element.
        var currency = DocumentCurrency(invoice);
        var category = TaxCategoryCode(invoice.TaxMode);
        // The rate is written with two decimals, so 19 becomes "19.00". An exempt invoice still
        // writes whatever TaxPercent holds.
        var percent = Money(invoice.TaxPercent);
        // Every amount is rounded to two decimals by Money and carries the document currency as
        // currencyID.
        XElement Amount(string name, decimal value) => new(Cbc + name, new XAttribute("currencyID", currency), Money(value));
        // The exemption reason is added only to the TaxCategory of the tax subtotal. The
        // ClassifiedTaxCategory in each line carries only ID, percent and scheme.
        XElement TaxCategory(string element) => new(Cac + element,
            new XElement(Cbc + "ID", category),
            new XElement(Cbc + "Percent", percent),
            element == "TaxCategory" && IsTaxExempt(invoice.TaxMode) ? new XElement(Cbc + "TaxExemptionReason", ExemptionReason(invoice.TaxMode)) : null,
            new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")));
        var (scheme, endpoint) = BuyerEndpoint(invoice);
        var seller = invoice.Seller;
        // Spaces inside the VAT ID are removed, so "DE 123 456 789" is written as "DE123456789".
        // The tax number below keeps its inner spaces and uses the scheme "FC" instead of "VAT".
        var vatId = seller.VatId?.Trim().Replace(" ", string.Empty);

        // LINQ to XML skips null children, so an absent due date, note, period or contact leaves
        // out its element rather than writing it empty. The order of the arguments is the order of
        // the elements in the output.
        var root = new XElement(Ubl + "Invoice",
            new XAttribute(XNamespace.Xmlns + "ubl", Ubl),
            new XAttribute(XNamespace.Xmlns + "cac", Cac),
            new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
            new XElement(Cbc + "CustomizationID", CustomizationId),
            new XElement(Cbc + "ProfileID", ProfileId),
            new XElement(Cbc + "ID", invoice.InvoiceNumber.Trim()),
            new XElement(Cbc + "IssueDate", Date(invoice.IssueDate)),
            invoice.DueDate is { } due ? new XElement(Cbc + "DueDate", Date(due)) : null,
            new XElement(Cbc + "InvoiceTypeCode", "380"),
            Blank(invoice.Note) ? null : new XElement(Cbc + "Note", invoice.Note!.Trim()),
            new XElement(Cbc + "DocumentCurrencyCode", currency),
            new XElement(Cbc + "BuyerReference", (invoice.BuyerReference ?? string.Empty).Trim()),
            invoice.PeriodStart is { } start && invoice.PeriodEnd is { } end
                ? new XElement(Cac + "InvoicePeriod", new XElement(Cbc + "StartDate", Date(start)), new XElement(Cbc + "EndDate", Date(end)))
                : null,
            new XElement(Cac + "AccountingSupplierParty", new XElement(Cac + "Party",
                Blank(seller.Email) ? null : new XElement(Cbc + "EndpointID", new XAttribute("schemeID", "EM"), seller.Email!.Trim()),
                PostalAddress(seller),
                Blank(vatId) ? null : new XElement(Cac + "PartyTaxScheme",
                    new XElement(Cbc + "CompanyID", vatId), new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT"))),
                Blank(seller.TaxNumber) ? null : new XElement(Cac + "PartyTaxScheme",
                    new XElement(Cbc + "CompanyID", seller.TaxNumber!.Trim()), new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "FC"))),
                new XElement(Cac + "PartyLegalEntity", new XElement(Cbc + "RegistrationName", seller.Name.Trim())),
                new XElement(Cac + "Contact",
                    new XElement(Cbc + "Name", (seller.ContactName ?? seller.Name).Trim()),
                    Blank(seller.Phone) ? null : new XElement(Cbc + "Telephone", seller.Phone!.Trim()),
                    Blank(seller.Email) ? null : new XElement(Cbc + "ElectronicMail", seller.Email!.Trim())))),
            new XElement(Cac + "AccountingCustomerParty", new XElement(Cac + "Party",
                endpoint is null ? null : new XElement(Cbc + "EndpointID", new XAttribute("schemeID", scheme), endpoint),
                PostalAddress(invoice.Buyer),
                new XElement(Cac + "PartyLegalEntity", new XElement(Cbc + "RegistrationName", invoice.Buyer.Name.Trim())),
                Blank(invoice.Buyer.ContactName) && Blank(invoice.Buyer.Phone) && Blank(invoice.Buyer.Email)
                    ? null
                    : new XElement(Cac + "Contact",
                        Blank(invoice.Buyer.ContactName) ? null : new XElement(Cbc + "Name", invoice.Buyer.ContactName!.Trim()),
                        Blank(invoice.Buyer.Phone) ? null : new XElement(Cbc + "Telephone", invoice.Buyer.Phone!.Trim()),
                        Blank(invoice.Buyer.Email) ? null : new XElement(Cbc + "ElectronicMail", invoice.Buyer.Email!.Trim())))),
            new XElement(Cac + "PaymentMeans",
                new XElement(Cbc + "PaymentMeansCode", "58"),
                new XElement(Cbc + "PaymentID", invoice.InvoiceNumber.Trim()),
                new XElement(Cac + "PayeeFinancialAccount",
                    new XElement(Cbc + "ID", NormalizeIban(invoice.Iban)),
                    Blank(invoice.AccountHolder) ? null : new XElement(Cbc + "Name", invoice.AccountHolder!.Trim()),
                    Blank(invoice.Bic) ? null : new XElement(Cac + "FinancialInstitutionBranch",
                        new XElement(Cbc + "ID", invoice.Bic!.Trim().ToUpperInvariant())))),
            Blank(invoice.PaymentTerms) ? null : new XElement(Cac + "PaymentTerms", new XElement(Cbc + "Note", invoice.PaymentTerms!.Trim())),
            new XElement(Cac + "TaxTotal",
                Amount("TaxAmount", invoice.TaxTotal),
                new XElement(Cac + "TaxSubtotal",
                    Amount("TaxableAmount", invoice.NetTotal),
                    Amount("TaxAmount", invoice.TaxTotal),
                    TaxCategory("TaxCategory"))),
            new XElement(Cac + "LegalMonetaryTotal",
                Amount("LineExtensionAmount", invoice.NetTotal),
                Amount("TaxExclusiveAmount", invoice.NetTotal),
                Amount("TaxInclusiveAmount", invoice.GrossTotal),
                Amount("PayableAmount", invoice.GrossTotal)),
            invoice.Lines.Select((line, index) => new XElement(Cac + "InvoiceLine",
                new XElement(Cbc + "ID", (index + 1).ToString(CultureInfo.InvariantCulture)),
                new XElement(Cbc + "InvoicedQuantity", new XAttribute("unitCode", line.UnitCode), Quantity(line.Quantity)),
                Amount("LineExtensionAmount", line.NetAmount),
                new XElement(Cac + "Item",
                    Blank(line.Description) ? null : new XElement(Cbc + "Description", line.Description!.Trim()),
                    new XElement(Cbc + "Name", line.Name.Trim()),
                    TaxCategory("ClassifiedTaxCategory")),
                new XElement(Cac + "Price", new XElement(Cbc + "PriceAmount", new XAttribute("currencyID", currency), Price(line.UnitPrice))))));
        // The invoice lines were numbered from 1 in list order as their IDs, and the invoice
        // number also serves as the PaymentID.
        return Serialize(root);
    }

    /// <summary>
    /// Street, city and postal code are left out when blank. The country defaults to "DE", so an
    /// address without a country code is written as German.
    /// </summary>
    private static XElement PostalAddress(EInvoiceParty party) => new(Cac + "PostalAddress",
        Blank(party.Street) ? null : new XElement(Cbc + "StreetName", party.Street!.Trim()),
        Blank(party.City) ? null : new XElement(Cbc + "CityName", party.City!.Trim()),
        Blank(party.PostalCode) ? null : new XElement(Cbc + "PostalZone", party.PostalCode!.Trim()),
        new XElement(Cac + "Country", new XElement(Cbc + "IdentificationCode",
            string.IsNullOrWhiteSpace(party.CountryCode) ? "DE" : party.CountryCode.Trim().ToUpperInvariant())));

    /// <summary>
    /// The pattern and the invariant culture give a fixed ISO form whatever the UI culture is.
    /// </summary>
    private static string Date(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Whitespace-only text counts as blank, both in every check and for every optional element.
    /// </summary>
    private static bool Blank(string? value) => string.IsNullOrWhiteSpace(value);

    /// <summary>
    /// This runs on the normalized value, so only upper-case letters can appear. The total length
    /// allowed is 15 to 34 characters (2 + 2 + 11…30).
    /// </summary>
    [GeneratedRegex(@"^[A-Z]{2}\d{2}[A-Z0-9]{11,30}$")]
    private static partial Regex IbanShape();

    [GeneratedRegex(@"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9\-]+(\.[A-Za-z0-9\-]+)*\.[A-Za-z]{2,}$")]
    private static partial Regex EmailShape();

    /// <summary>
    /// The shape is two to twelve digits, an optional hyphenated middle part of up to 30 letters or
    /// digits, and two final digits. Both "05315-12345-06" and "05315-06" match.
    /// </summary>
    [GeneratedRegex(@"^\d{2,12}(-[A-Za-z0-9]{1,30})?-\d{2}$")]
    private static partial Regex LeitwegShape();
}
