using System.Xml.Linq;
using GalneRen.Core.Services.Billing;

namespace GalneRen.Tests.Core;

/// <summary>The e-invoice: XRechnung rules and the CII/UBL documents built from an invoice.</summary>
public class EInvoiceTests
{
    /// <summary>
    /// Defaults give an invoice that passes validation; each argument changes one thing a test
    /// needs: tax mode, routing id or IBAN.
    /// </summary>
    private static EInvoice Invoice(EInvoiceTaxMode mode = EInvoiceTaxMode.ExemptSocialServices, string? leitweg = "05315-12345-06",
        string iban = "DE89 3704 0044 0532 0130 00") => new()
    {
        InvoiceNumber = "RE-2026-017",
        IssueDate = new DateOnly(2026, 4, 2),
        DueDate = new DateOnly(2026, 4, 30),
        PeriodStart = new DateOnly(2026, 3, 1),
        PeriodEnd = new DateOnly(2026, 3, 31),
        BuyerReference = leitweg,
        Seller = new EInvoiceParty
        {
            Name = "Ambulante Hilfen Schneider", Street = "Hafenweg 3", PostalCode = "44137", City = "Dortmund",
            ContactName = "Anna Schneider", Phone = "0231 555010", Email = "rechnung@schneider-hilfen.de", TaxNumber = "314/5802/1234",
        },
        Buyer = new EInvoiceParty { Name = "Stadt Dortmund, Jugendamt", Street = "Ostwall 64", PostalCode = "44135", City = "Dortmund" },
        Lines =
        [
            new EInvoiceLine("Fachleistungsstunde", 12.5m, "HUR", 61.40m),
            new EInvoiceLine("Fahrtzeit", 2m, "HUR", 30.70m),
        ],
        TaxMode = mode,
        Iban = iban,
    };

    [Fact]
    public void A_complete_invoice_passes_and_missing_routing_or_bad_iban_are_named()
    {
        Assert.Empty(XRechnung.Validate(Invoice()));

        // Without the routing id, both the buyer reference and the buyer endpoint are reported.
        // Changing the IBAN's last digit breaks its mod-97 check digits.
        var issues = XRechnung.Validate(Invoice(leitweg: null, iban: "DE89 3704 0044 0532 0130 01"));
        Assert.Contains(EInvoiceIssue.BuyerReferenceMissing, issues);
        Assert.Contains(EInvoiceIssue.BuyerEndpointMissing, issues);
        Assert.Contains(EInvoiceIssue.IbanInvalid, issues);

        // A line priced at zero is reported even when everything else is complete.
        Assert.Contains(EInvoiceIssue.LineWithoutPrice, XRechnung.Validate(Invoice() with { Lines = [new EInvoiceLine("Pauschale", 1m, "C62", 0m)] }));
    }

    [Fact]
    public void The_cii_states_totals_and_the_exemption_of_social_services()
    {
        var invoice = Invoice();
        var cii = XDocument.Parse(Zugferd.WriteCii(invoice));
        XNamespace ram = Zugferd.Ram;

        // 12.5 × 61.40 = 767.50, plus 2 × 30.70 = 61.40, gives 828.90.
        Assert.Equal("828.90", invoice.NetTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
        // First picks the tax element that carries a BasisAmount, the one holding the invoice's
        // tax breakdown.
        var tax = cii.Descendants(ram + "ApplicableTradeTax").First(e => e.Element(ram + "BasisAmount") is not null);
        Assert.Equal("E", tax.Element(ram + "CategoryCode")!.Value);
        Assert.Contains("§ 4 Nr. 25 UStG", tax.Element(ram + "ExemptionReason")!.Value);
        // Under the exemption no tax is added, so the grand total equals the net total.
        Assert.Equal("828.90", cii.Descendants(ram + "GrandTotalAmount").Single().Value);
        // The IBAN is written without its grouping spaces.
        Assert.Equal("DE89370400440532013000", cii.Descendants(ram + "IBANID").Single().Value);
        Assert.Equal(2, cii.Descendants(ram + "IncludedSupplyChainTradeLineItem").Count());
    }

    [Fact]
    public void Standard_rate_invoices_carry_the_tax_in_both_syntaxes()
    {
        var invoice = Invoice(EInvoiceTaxMode.Standard);
        // 828.90 at 19 % is 157.491, rounded to 157.49.
        Assert.Equal(157.49m, invoice.TaxTotal);

        var cii = XDocument.Parse(Zugferd.WriteCii(invoice));
        XNamespace ram = Zugferd.Ram;
        Assert.Equal("S", cii.Descendants(ram + "CategoryCode").First().Value);
        // 828.90 net plus 157.49 tax.
        Assert.Equal("986.39", cii.Descendants(ram + "DuePayableAmount").Single().Value);

        var ubl = XDocument.Parse(XRechnung.Write(invoice));
        Assert.Equal(XRechnung.CustomizationId, ubl.Root!.Element(XRechnung.Cbc + "CustomizationID")!.Value);
        Assert.Equal("986.39", ubl.Descendants(XRechnung.Cbc + "PayableAmount").Single().Value);
        Assert.Equal("05315-12345-06", ubl.Descendants(XRechnung.Cbc + "BuyerReference").Single().Value);
        var endpoint = ubl.Descendants(XRechnung.Cac + "AccountingCustomerParty").Descendants(XRechnung.Cbc + "EndpointID").Single();
        Assert.Equal("0204", endpoint.Attribute("schemeID")!.Value);
    }
}
