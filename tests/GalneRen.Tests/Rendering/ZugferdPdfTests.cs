/*
 * Checks ZugferdPdf.Create on an invoice with a chosen number of lines. The XML in the result must
 * sit in the embedded-file name tree as factur-x.xml, with an Alternative relationship and
 * byte-equal content. The catalog must carry /AF, /OutputIntents and XMP metadata stating an
 * INVOICE document type and PDF/A part 3. A 60-line invoice must run over several pages, each
 * numbered against the total.
 */
using System.Text;
using GalneRen.Core.Services.Billing;
using GalneRen.Infrastructure.Export.Rendering;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace GalneRen.Tests.Rendering;

public class ZugferdPdfTests
{
    /// <summary>
    /// The lines differ only in the number in their description, so the last line's text marks the
    /// end of the invoice body.
    /// </summary>
    private static EInvoice Invoice(int lines) => new()
    {
        InvoiceNumber = "RE-2024-0042",
        IssueDate = new DateOnly(2024, 3, 4),
        DueDate = new DateOnly(2024, 3, 18),
        BuyerReference = "04011000-12345-67",
        Seller = new EInvoiceParty { Name = "Praxis Ostrowski", Street = "Hafenweg 3", PostalCode = "20457", City = "Hamburg", TaxNumber = "22/123/45678" },
        Buyer = new EInvoiceParty { Name = "Jugendamt Hamburg-Mitte", Street = "Klosterwall 2", PostalCode = "20095", City = "Hamburg" },
        Lines = Enumerable.Range(1, lines)
            .Select(i => new EInvoiceLine($"Fachleistungsstunde {i}", 1.5m, "HUR", 68.40m, "Hausbesuch"))
            .ToList(),
        TaxMode = EInvoiceTaxMode.Standard,
        Iban = "DE02120300000000202051",
    };

    [Fact]
    public void Pdf_carries_the_invoice_xml_as_its_factur_x_attachment()
    {
        var result = ZugferdPdf.Create(Invoice(3), new DateTimeOffset(2024, 3, 4, 12, 0, 0, TimeSpan.Zero));

        using var document = PdfReader.Open(new MemoryStream(result.Pdf), PdfDocumentOpenMode.Import);
        // The name tree's /Names array alternates keys and file specifications, so index 0 holds
        // the file name and index 1 the reference to its specification.
        var names = document.Internals.Catalog.Elements.GetDictionary("/Names")!
            .Elements.GetDictionary("/EmbeddedFiles")!.Elements.GetArray("/Names")!;
        Assert.Equal("factur-x.xml", ((PdfString)names.Elements[0]).Value);
        var specification = (PdfDictionary)((PdfReference)names.Elements[1]).Value;
        Assert.Equal("/Alternative", specification.Elements.GetName("/AFRelationship"));
        // The specification's /EF entry points to the embedded stream, whose unfiltered bytes must
        // match the XML the result returns.
        var stream = (PdfDictionary)((PdfReference)specification.Elements.GetDictionary("/EF")!.Elements["/F"]!).Value;
        Assert.Equal(result.Xml, stream.Stream.UnfilteredValue);
        Assert.Contains("RE-2024-0042", Encoding.UTF8.GetString(result.Xml));

        Assert.NotNull(document.Internals.Catalog.Elements.GetArray("/AF"));
        Assert.NotNull(document.Internals.Catalog.Elements.GetArray("/OutputIntents"));
        var metadata = (PdfDictionary)((PdfReference)document.Internals.Catalog.Elements["/Metadata"]!).Value;
        var xmp = Encoding.UTF8.GetString(metadata.Stream.UnfilteredValue);
        Assert.Contains("<fx:DocumentType>INVOICE</fx:DocumentType>", xmp);
        Assert.Contains("<pdfaid:part>3</pdfaid:part>", xmp);
    }

    [Fact]
    public void Pdf_shows_the_invoice_and_numbers_its_pages()
    {
        var result = ZugferdPdf.Create(Invoice(60), new DateTimeOffset(2024, 3, 4, 12, 0, 0, TimeSpan.Zero));

        using var document = PdfReader.Open(new MemoryStream(result.Pdf), PdfDocumentOpenMode.Import);
        Assert.True(document.PageCount > 1);
        var text = PdfText.Of(result.Pdf);
        Assert.Contains("RE-2024-0042", text);
        Assert.Contains("Jugendamt", text);
        // PdfText joins separate string fragments with a space, which can double a space already
        // inside a fragment, so double spaces are collapsed before the search.
        Assert.Contains("Fachleistungsstunde 60", text.Replace("  ", " "));
        // Page numbers are checked only by their total part, written as a slash and the page
        // count.
        Assert.Contains($"/ {document.PageCount}", text);
    }
}
