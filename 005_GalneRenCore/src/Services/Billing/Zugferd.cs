/*
 * Turns an EInvoice into Cross Industry Invoice XML for embedding in a PDF/A-3 as
 * ZUGFeRD/Factur-X, and supplies the metadata strings that embedding needs. Validation, currency,
 * tax category, exemption text, number formatting, IBAN normalisation, the buyer endpoint and
 * serialisation all come from XRechnung, so both formats share one set of rules. WriteCii builds
 * the whole element tree in one expression, with private helpers for line items, parties,
 * addresses and dates. The class holds no state beyond constants and namespaces.
 */
namespace GalneRen.Core.Services.Billing;

using System.Globalization;
using System.Xml.Linq;

/// <summary>
/// PDF/A-3 embedding metadata for XRechnung CII as ZUGFeRD/Factur-X.
/// </summary>
public static class Zugferd
{
    /// <summary>
    /// Fixed values for the embedded attachment and its XMP description; GuidelineId is also
    /// written into the document context of every generated XML.
    /// </summary>
    public const string GuidelineId = "urn:cen.eu:en16931:2017";
    public const string ConformanceLevel = "EN 16931";
    public const string DocumentType = "INVOICE";
    public const string FacturXVersion = "1.0";
    public const string EmbeddedFileName = "factur-x.xml";
    public const string FacturXNamespace = "urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#";

    /// <summary>
    /// The four CII namespaces, declared on the root with the prefixes rsm, ram, udt and qdt so
    /// every element below serialises with those prefixes.
    /// </summary>
    public static readonly XNamespace Rsm = "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100";
    public static readonly XNamespace Ram = "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100";
    public static readonly XNamespace Udt = "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100";
    public static readonly XNamespace Qdt = "urn:un:unece:uncefact:data:standard:QualifiedDataType:100";

    /// <summary>
    /// Delegates to XRechnung.Validate, so a ZUGFeRD invoice is checked by exactly the same rules
    /// as an XRechnung one.
    /// </summary>
    public static IReadOnlyList<EInvoiceIssue> Validate(EInvoice invoice) => XRechnung.Validate(invoice);

    public static string FileStem(EInvoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        // Every character that is not a letter, digit, '-' or '_' becomes '-', and a null number
        // is treated as empty; for example, "A 12/B" gives "A-12-B".
        var safe = new string((invoice.InvoiceNumber ?? string.Empty).Trim()
            .Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '-')
            .ToArray());
        // A number that is blank after trimming falls back to "invoice", so the stem is never just
        // "zugferd-".
        return "zugferd-" + (safe.Length == 0 ? "invoice" : safe);
    }

    /// <summary>
    /// InvoiceNumber must be non-null here because it is trimmed directly, unlike in FileStem.
    /// </summary>
    public static string WriteCii(EInvoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        // Computed once and reused for the header tax block and every line item, so the whole
        // invoice carries a single tax category and rate.
        var currency = XRechnung.DocumentCurrency(invoice);
        var category = XRechnung.TaxCategoryCode(invoice.TaxMode);
        var percent = XRechnung.Money(invoice.TaxPercent);

        // LINQ to XML skips null content, so each "? null" branch leaves out an optional element
        // entirely rather than writing an empty one. Children are added in the order written; keep
        // the order when inserting elements, because CII schemas define ordered sequences. The
        // delivery date is PeriodEnd, or IssueDate when there is no PeriodEnd. A billing period is
        // written only when both ends are set, and payment terms are written when either a
        // description or a due date exists. LineTotalAmount and TaxBasisTotalAmount both use
        // NetTotal, and DuePayableAmount equals GrossTotal.
        var document = new XElement(Rsm + "CrossIndustryInvoice",
            new XAttribute(XNamespace.Xmlns + "rsm", Rsm),
            new XAttribute(XNamespace.Xmlns + "ram", Ram),
            new XAttribute(XNamespace.Xmlns + "udt", Udt),
            new XAttribute(XNamespace.Xmlns + "qdt", Qdt),
            new XElement(Rsm + "ExchangedDocumentContext",
                new XElement(Ram + "GuidelineSpecifiedDocumentContextParameter",
                    new XElement(Ram + "ID", GuidelineId))),
            new XElement(Rsm + "ExchangedDocument",
                new XElement(Ram + "ID", invoice.InvoiceNumber.Trim()),
                new XElement(Ram + "TypeCode", "380"),
                new XElement(Ram + "IssueDateTime", DateTimeString(invoice.IssueDate)),
                string.IsNullOrWhiteSpace(invoice.Note)
                    ? null
                    : new XElement(Ram + "IncludedNote", new XElement(Ram + "Content", invoice.Note.Trim()))),
            new XElement(Rsm + "SupplyChainTradeTransaction",
                invoice.Lines.Select((line, index) => LineItem(line, index, category, percent)),
                new XElement(Ram + "ApplicableHeaderTradeAgreement",
                    string.IsNullOrWhiteSpace(invoice.BuyerReference)
                        ? null
                        : new XElement(Ram + "BuyerReference", invoice.BuyerReference.Trim()),
                    SellerParty(invoice),
                    BuyerParty(invoice)),
                new XElement(Ram + "ApplicableHeaderTradeDelivery",
                    new XElement(Ram + "ActualDeliverySupplyChainEvent",
                        new XElement(Ram + "OccurrenceDateTime",
                            DateTimeString(invoice.PeriodEnd ?? invoice.IssueDate)))),
                new XElement(Ram + "ApplicableHeaderTradeSettlement",
                    new XElement(Ram + "PaymentReference", invoice.InvoiceNumber.Trim()),
                    new XElement(Ram + "InvoiceCurrencyCode", currency),
                    new XElement(Ram + "SpecifiedTradeSettlementPaymentMeans",
                        new XElement(Ram + "TypeCode", "58"),
                        new XElement(Ram + "PayeePartyCreditorFinancialAccount",
                            new XElement(Ram + "IBANID", XRechnung.NormalizeIban(invoice.Iban)),
                            string.IsNullOrWhiteSpace(invoice.AccountHolder)
                                ? null
                                : new XElement(Ram + "AccountName", invoice.AccountHolder.Trim())),
                        string.IsNullOrWhiteSpace(invoice.Bic)
                            ? null
                            : new XElement(Ram + "PayeeSpecifiedCreditorFinancialInstitution",
                                new XElement(Ram + "BICID",
                                    invoice.Bic.Trim().ToUpperInvariant()))),
                    new XElement(Ram + "ApplicableTradeTax",
                        new XElement(Ram + "CalculatedAmount", XRechnung.Money(invoice.TaxTotal)),
                        new XElement(Ram + "TypeCode", "VAT"),
                        XRechnung.IsTaxExempt(invoice.TaxMode)
                            ? new XElement(Ram + "ExemptionReason", XRechnung.ExemptionReason(invoice.TaxMode))
                            : null,
                        new XElement(Ram + "BasisAmount", XRechnung.Money(invoice.NetTotal)),
                        new XElement(Ram + "CategoryCode", category),
                        new XElement(Ram + "RateApplicablePercent", percent)),
                    invoice.PeriodStart is { } start && invoice.PeriodEnd is { } end
                        ? new XElement(Ram + "BillingSpecifiedPeriod",
                            new XElement(Ram + "StartDateTime", DateTimeString(start)),
                            new XElement(Ram + "EndDateTime", DateTimeString(end)))
                        : null,
                    !string.IsNullOrWhiteSpace(invoice.PaymentTerms) || invoice.DueDate is not null
                        ? new XElement(Ram + "SpecifiedTradePaymentTerms",
                            string.IsNullOrWhiteSpace(invoice.PaymentTerms)
                                ? null
                                : new XElement(Ram + "Description", invoice.PaymentTerms.Trim()),
                            invoice.DueDate is { } due
                                ? new XElement(Ram + "DueDateDateTime", DateTimeString(due))
                                : null)
                        : null,
                    new XElement(Ram + "SpecifiedTradeSettlementHeaderMonetarySummation",
                        new XElement(Ram + "LineTotalAmount", XRechnung.Money(invoice.NetTotal)),
                        new XElement(Ram + "TaxBasisTotalAmount", XRechnung.Money(invoice.NetTotal)),
                        new XElement(Ram + "TaxTotalAmount",
                            new XAttribute("currencyID", currency),
                            XRechnung.Money(invoice.TaxTotal)),
                        new XElement(Ram + "GrandTotalAmount", XRechnung.Money(invoice.GrossTotal)),
                        new XElement(Ram + "DuePayableAmount", XRechnung.Money(invoice.GrossTotal))))));

        return XRechnung.Serialize(document);
    }

    /// <summary>
    /// Builds one line. LineID is the zero-based index plus one, so the first line is "1". Price,
    /// quantity and net amount go through XRechnung's formatters, and the tax category and rate are
    /// the invoice-wide ones passed in.
    /// </summary>
    private static XElement LineItem(EInvoiceLine line, int index, string category, string percent)
        => new XElement(Ram + "IncludedSupplyChainTradeLineItem",
            new XElement(Ram + "AssociatedDocumentLineDocument",
                new XElement(Ram + "LineID", (index + 1).ToString(CultureInfo.InvariantCulture))),
            new XElement(Ram + "SpecifiedTradeProduct",
                new XElement(Ram + "Name", line.Name.Trim()),
                string.IsNullOrWhiteSpace(line.Description)
                    ? null
                    : new XElement(Ram + "Description", line.Description.Trim())),
            new XElement(Ram + "SpecifiedLineTradeAgreement",
                new XElement(Ram + "NetPriceProductTradePrice",
                    new XElement(Ram + "ChargeAmount", XRechnung.Price(line.UnitPrice)))),
            new XElement(Ram + "SpecifiedLineTradeDelivery",
                new XElement(Ram + "BilledQuantity",
                    new XAttribute("unitCode", line.UnitCode),
                    XRechnung.Quantity(line.Quantity))),
            new XElement(Ram + "SpecifiedLineTradeSettlement",
                new XElement(Ram + "ApplicableTradeTax",
                    new XElement(Ram + "TypeCode", "VAT"),
                    new XElement(Ram + "CategoryCode", category),
                    new XElement(Ram + "RateApplicablePercent", percent)),
                new XElement(Ram + "SpecifiedTradeSettlementLineMonetarySummation",
                    new XElement(Ram + "LineTotalAmount", XRechnung.Money(line.NetAmount)))));

    private static XElement SellerParty(EInvoice invoice)
    {
        var seller = invoice.Seller;
        // Spaces are removed from the VAT ID, so "DE 123 456" becomes "DE123456"; a null VatId
        // stays null.
        var vatId = seller.VatId?.Trim().Replace(" ", string.Empty);
        // An ID element carrying the tax number appears only when there is no VAT ID. When both
        // exist, two SpecifiedTaxRegistration entries follow, one with scheme "VA" and one with
        // "FC". The contact name falls back to the seller name only when ContactName is null, not
        // when it is blank. The email is written twice: as the contact address and as an
        // electronic address with scheme "EM".
        return new XElement(Ram + "SellerTradeParty",
            string.IsNullOrWhiteSpace(vatId) && !string.IsNullOrWhiteSpace(seller.TaxNumber)
                ? new XElement(Ram + "ID", seller.TaxNumber.Trim())
                : null,
            new XElement(Ram + "Name", seller.Name.Trim()),
            new XElement(Ram + "DefinedTradeContact",
                new XElement(Ram + "PersonName", (seller.ContactName ?? seller.Name).Trim()),
                string.IsNullOrWhiteSpace(seller.Phone)
                    ? null
                    : new XElement(Ram + "TelephoneUniversalCommunication",
                        new XElement(Ram + "CompleteNumber", seller.Phone.Trim())),
                string.IsNullOrWhiteSpace(seller.Email)
                    ? null
                    : new XElement(Ram + "EmailURIUniversalCommunication",
                        new XElement(Ram + "URIID", seller.Email.Trim()))),
            Address(seller),
            string.IsNullOrWhiteSpace(seller.Email)
                ? null
                : new XElement(Ram + "URIUniversalCommunication",
                    new XElement(Ram + "URIID", new XAttribute("schemeID", "EM"), seller.Email.Trim())),
            string.IsNullOrWhiteSpace(vatId)
                ? null
                : new XElement(Ram + "SpecifiedTaxRegistration",
                    new XElement(Ram + "ID", new XAttribute("schemeID", "VA"), vatId)),
            string.IsNullOrWhiteSpace(seller.TaxNumber)
                ? null
                : new XElement(Ram + "SpecifiedTaxRegistration",
                    new XElement(Ram + "ID", new XAttribute("schemeID", "FC"), seller.TaxNumber.Trim())));
    }

    private static XElement BuyerParty(EInvoice invoice)
    {
        var buyer = invoice.Buyer;
        // The scheme and endpoint come from XRechnung, and the URIUniversalCommunication element
        // is left out when the endpoint is blank.
        var (scheme, endpoint) = XRechnung.BuyerEndpoint(invoice);
        // The buyer contact block is written only if at least one of name, phone or email is set,
        // and each of those is then added on its own.
        var hasContact = !string.IsNullOrWhiteSpace(buyer.ContactName)
            || !string.IsNullOrWhiteSpace(buyer.Phone)
            || !string.IsNullOrWhiteSpace(buyer.Email);
        return new XElement(Ram + "BuyerTradeParty",
            new XElement(Ram + "Name", buyer.Name.Trim()),
            hasContact
                ? new XElement(Ram + "DefinedTradeContact",
                    string.IsNullOrWhiteSpace(buyer.ContactName)
                        ? null
                        : new XElement(Ram + "PersonName", buyer.ContactName.Trim()),
                    string.IsNullOrWhiteSpace(buyer.Phone)
                        ? null
                        : new XElement(Ram + "TelephoneUniversalCommunication",
                            new XElement(Ram + "CompleteNumber", buyer.Phone.Trim())),
                    string.IsNullOrWhiteSpace(buyer.Email)
                        ? null
                        : new XElement(Ram + "EmailURIUniversalCommunication",
                            new XElement(Ram + "URIID", buyer.Email.Trim())))
                : null,
            Address(buyer),
            string.IsNullOrWhiteSpace(endpoint)
                ? null
                : new XElement(Ram + "URIUniversalCommunication",
                    new XElement(Ram + "URIID", new XAttribute("schemeID", scheme), endpoint)));
    }

    /// <summary>
    /// Street, postcode and city are optional, while CountryID is always written: it is
    /// upper-cased, so " at " becomes "AT", and defaults to "DE" when blank.
    /// </summary>
    private static XElement Address(EInvoiceParty party)
        => new XElement(Ram + "PostalTradeAddress",
            string.IsNullOrWhiteSpace(party.PostalCode) ? null : new XElement(Ram + "PostcodeCode", party.PostalCode.Trim()),
            string.IsNullOrWhiteSpace(party.Street) ? null : new XElement(Ram + "LineOne", party.Street.Trim()),
            string.IsNullOrWhiteSpace(party.City) ? null : new XElement(Ram + "CityName", party.City.Trim()),
            new XElement(Ram + "CountryID",
                string.IsNullOrWhiteSpace(party.CountryCode) ? "DE" : party.CountryCode.Trim().ToUpperInvariant()));

    /// <summary>
    /// Uses the invariant culture so the eight-digit yyyyMMdd text does not depend on the current
    /// culture's digits or calendar; the "102" format attribute goes with that pattern.
    /// </summary>
    private static XElement DateTimeString(DateOnly date)
        => new XElement(Udt + "DateTimeString",
            new XAttribute("format", "102"),
            date.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
}
