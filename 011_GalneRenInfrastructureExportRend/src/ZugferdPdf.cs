/*
 * Produces a hybrid e-invoice: a printable PDF built with MigraDoc and PDFsharp that carries the
 * CII XML as an embedded file, plus the same XML as a separate file. Create writes the XML once
 * and passes those exact bytes to Compose, so the embedded copy and the returned copy are
 * identical. Compose renders the layout from BuildDocument, sets document info, adds the sRGB
 * output intent and the file attachment, and only then saves. The saved bytes are patched
 * afterwards: ReplaceMetadata swaps the catalog's metadata object for the packet from BuildXmp and
 * shifts the cross-reference offsets behind it. That patching works on text offsets and relies on
 * a classic xref table with a trailer.
 */
namespace GalneRen.Infrastructure.Export.Rendering;

using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Billing;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

/// <summary>
/// The human-readable PDF of an e-invoice, composed with MigraDoc: header, parties,
/// positions, tax summary, payment details and footer, with the machine-readable CII XML
/// embedded as "factur-x.xml" at AFRelationship /Alternative.
/// </summary>
/// <remarks>
/// For PDF/A-3 the document gets an sRGB /OutputIntent, an /AF array pointing at the
/// embedded file, and an XMP packet with the dc/pdf/xmp/pdfaid schemas and the Factur-X
/// extension schema (fx:DocumentType=INVOICE, fx:ConformanceLevel=EN 16931). The packet
/// replaces the /Metadata stream of the saved file, which needs a classic cross-reference table.
/// </remarks>
public static partial class ZugferdPdf
{
    /// <summary>The MIME type of the composed PDF document.</summary>
    public const string PdfMimeType = "application/pdf";

    /// <summary>The MIME type of the embedded CII payload ("factur-x.xml").</summary>
    public const string XmlMimeType = "application/xml";

    /// <summary>
    /// Font name for the Normal style; Compose registers OpenSansFontResolver before any rendering
    /// so that MigraDoc can resolve it.
    /// </summary>
    private const string Font = "Open Sans";
    /// <summary>
    /// Manifest resource name looked up in the PDFsharp assembly; AddOutputIntent throws if that
    /// assembly does not contain it.
    /// </summary>
    private const string SrgbProfileResource = "PdfSharp.Resources.sRGB2014.icc";
    /// <summary>
    /// Written verbatim into the opening xpacket processing instruction of the XMP packet.
    /// </summary>
    private const string XmpPacketId = "W5M0MpCehiHzreSzNTczkc9d";

    /// <summary>
    /// Builds the PDF and the CII XML of an e-invoice.
    /// </summary>
    /// <param name="invoice">The invoice.</param>
    /// <param name="createdAt">The pinned composition timestamp.</param>
    /// <returns>A package with the composed PDF and embedded CII payload.</returns>
    public static ZugferdDocument Create(EInvoice invoice, DateTimeOffset createdAt)
    {
        // The XML is serialized only once, so the embedded attachment and the standalone .xml file
        // always carry byte-identical content.
        ArgumentNullException.ThrowIfNull(invoice);
        var xml = Zugferd.WriteCii(invoice);
        // UTF-8 without a byte order mark, so the payload starts directly with the XML text.
        var xmlBytes = new UTF8Encoding(false).GetBytes(xml);
        var pdf = Compose(invoice, xmlBytes, createdAt);
        // Both output files share one stem and differ only in their extension.
        var stem = Zugferd.FileStem(invoice);
        return new ZugferdDocument(stem + ".pdf", pdf, stem + ".xml", xmlBytes);
    }

    /// <summary>
    /// Composes the PDF/A-3 visual part with the embedded CII XML.
    /// </summary>
    /// <param name="invoice">The invoice.</param>
    /// <param name="ciiXml">The CII payload, embedded as "factur-x.xml".</param>
    /// <param name="createdAt">The pinned composition timestamp.</param>
    /// <returns>The PDF document bytes.</returns>
    public static byte[] Compose(EInvoice invoice, byte[] ciiXml, DateTimeOffset createdAt)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        ArgumentNullException.ThrowIfNull(ciiXml);
        // Must run before RenderDocument, because rendering has to resolve the Open Sans font used
        // by the Normal style.
        OpenSansFontResolver.EnsureRegistered();
        var renderer = new PdfDocumentRenderer { Document = BuildDocument(invoice) };
        renderer.RenderDocument();
        var pdf = renderer.PdfDocument;
        // The local wall-clock value is reused for the info dates, the attachment's /Params and
        // the XMP dates, so all three agree.
        var ts = createdAt.LocalDateTime;
        // Uses the same label and trimmed number as the heading drawn on the page.
        pdf.Info.Title = ExportStrings.Get("EInv_Pdf_Title") + " " + invoice.InvoiceNumber.Trim();
        pdf.Info.Author = invoice.Seller.Name.Trim();
        pdf.Info.Subject = ExportStrings.Get("EInv_Pdf_Subject");
        // This value is also written to xmp:CreatorTool, because BuildXmp reads pdf.Info.
        pdf.Info.Creator = "Focus Family";
        pdf.Info.CreationDate = ts;
        pdf.Info.ModificationDate = ts;
        // The output intent and the attachment must be added before Save, because only the saved
        // bytes are patched afterwards.
        AddOutputIntent(pdf);
        EmbedInvoiceXml(pdf, ciiXml, ts);

        // closeStream: false leaves the memory stream open for ToArray after saving.
        using var stream = new MemoryStream();
        pdf.Save(stream, closeStream: false);
        // The XMP is built after Save so that it reads the info values as they stand once the
        // document has been written, including Producer, which is not set here.
        var xmp = BuildXmp(pdf.Info, ts);
        // Throws if the saved file has no classic trailer or if its catalog has no /Metadata
        // reference.
        return ReplaceMetadata(stream.ToArray(), xmp);
    }

    private static Document BuildDocument(EInvoice invoice)
    {
        // Dates and numbers follow the current thread culture, so the same invoice renders
        // differently on machines with different cultures.
        var culture = CultureInfo.CurrentCulture;
        var currency = XRechnung.DocumentCurrency(invoice);
        // N2 adds group separators and two decimals; in de-DE, 1234.5 becomes "1.234,50" followed
        // by a space and the document currency.
        string Money(decimal value) => value.ToString("N2", culture) + " " + currency;
        var document = new Document();
        var normal = document.Styles[StyleNames.Normal];
        normal.Font.Name = Font;
        normal.Font.Size = 9.5;
        normal.ParagraphFormat.SpaceAfter = "2pt";
        var section = document.AddSection();
        var page = section.PageSetup;
        page.PageFormat = PageFormat.A4;
        // Margins are 2.0 cm top, 2.4 cm bottom, 2.2 cm left and 2.0 cm right, with the footer 1.0
        // cm from the page edge.
        page.TopMargin = Unit.FromCentimeter(20.0 / 10);
        page.BottomMargin = Unit.FromCentimeter(24.0 / 10);
        page.LeftMargin = Unit.FromCentimeter(22.0 / 10);
        page.RightMargin = Unit.FromCentimeter(20.0 / 10);
        page.FooterDistance = Unit.FromCentimeter(10.0 / 10);

        var seller = invoice.Seller;
        var returnAddress = section.AddParagraph();
        returnAddress.Format.Font.Size = 7.5;
        returnAddress.Format.Font.Color = Colors.DimGray;
        returnAddress.Format.SpaceAfter = "10pt";
        // Small grey sender line above the address block; blank parts are dropped so no empty
        // separators appear.
        returnAddress.AddText(string.Join(" · ", new[] { seller.Name, seller.Street, Join(seller.PostalCode, seller.City) }.Where(x => !string.IsNullOrWhiteSpace(x))));
        var parties = section.AddTable();
        // 7.6 cm plus 9.2 cm gives 16.8 cm, the A4 width of 21 cm minus the 2.2 cm and 2.0 cm side
        // margins; the items and totals tables add up to the same width.
        parties.AddColumn(Unit.FromCentimeter(76.0 / 10));
        parties.AddColumn(Unit.FromCentimeter(92.0 / 10));
        var row = parties.AddRow();
        var buyerCell = row.Cells[0].AddParagraph();
        var buyer = invoice.Buyer;
        // The buyer name comes first and in bold; each further line adds its own line break, so
        // the block never ends in an empty line.
        buyerCell.AddFormattedText(buyer.Name.Trim(), TextFormat.Bold);
        // CountryLine returns null for German or blank country codes, so a domestic address gets
        // no country line.
        foreach (var line in new[] { buyer.ContactName, buyer.Street, Join(buyer.PostalCode, buyer.City), CountryLine(buyer) })
            if (!string.IsNullOrWhiteSpace(line)) { buyerCell.AddLineBreak(); buyerCell.AddText(line.Trim()); }
        var factsCell = row.Cells[1];
        AddFact(factsCell, "EInv_Pdf_Number", invoice.InvoiceNumber.Trim());
        AddFact(factsCell, "EInv_Pdf_IssueDate", invoice.IssueDate.ToString("d", culture));
        // The due date is optional; the service period is shown only when both its start and its
        // end are set.
        if (invoice.DueDate is { } due) AddFact(factsCell, "EInv_Pdf_DueDate", due.ToString("d", culture));
        if (invoice.PeriodStart is { } start && invoice.PeriodEnd is { } end)
            AddFact(factsCell, "EInv_Pdf_Period", start.ToString("d", culture) + " – " + end.ToString("d", culture));
        if (!string.IsNullOrWhiteSpace(invoice.BuyerReference)) AddFact(factsCell, "EInv_Pdf_BuyerReference", invoice.BuyerReference.Trim());

        var title = section.AddParagraph(ExportStrings.Get("EInv_Pdf_Title") + " " + invoice.InvoiceNumber.Trim());
        title.Format.Font.Size = 15;
        title.Format.Font.Bold = true;
        title.Format.SpaceBefore = "22pt";
        title.Format.SpaceAfter = "6pt";
        if (!string.IsNullOrWhiteSpace(invoice.Note))
            section.AddParagraph(invoice.Note.Trim()).Format.SpaceAfter = "8pt";

        var items = section.AddTable();
        items.Borders.Bottom.Width = 0.25;
        items.Borders.Bottom.Color = Colors.LightGray;
        items.TopPadding = 3;
        items.BottomPadding = 3;
        // Widths 0.9 + 7.1 + 2.6 + 3.0 + 3.2 = 16.8 cm, for position, description, quantity, unit
        // price and amount.
        foreach (var width in new[] { 0.9, 7.1, 2.6, 3.0, 3.2 }) items.AddColumn(Unit.FromCentimeter(width));
        items.Columns[2].Format.Alignment = ParagraphAlignment.Right;
        items.Columns[3].Format.Alignment = ParagraphAlignment.Right;
        items.Columns[4].Format.Alignment = ParagraphAlignment.Right;
        var header = items.AddRow();
        // A heading row repeats at the top of every page when the positions table breaks across
        // pages.
        header.HeadingFormat = true;
        header.Format.Font.Bold = true;
        header.Shading.Color = new Color(240, 240, 240);
        string[] labels = { "EInv_Pdf_Position", "EInv_Pdf_Description", "EInv_Pdf_Quantity", "EInv_Pdf_UnitPrice", "EInv_Pdf_Amount" };
        for (var i = 0; i < labels.Length; i++) header.Cells[i].AddParagraph(ExportStrings.Get(labels[i]));
        for (var i = 0; i < invoice.Lines.Count; i++)
        {
            var line = invoice.Lines[i];
            var lineRow = items.AddRow();
            // Positions are numbered from 1 in list order, with invariant digits.
            lineRow.Cells[0].AddParagraph((i + 1).ToString(CultureInfo.InvariantCulture));
            var description = lineRow.Cells[1].AddParagraph(line.Name.Trim());
            if (!string.IsNullOrWhiteSpace(line.Description))
            { description.AddLineBreak(); description.AddFormattedText(line.Description.Trim(), new Font { Size = 8, Color = Colors.DimGray }); }
            // Quantity shows up to four decimals with trailing zeros dropped (2.5000 becomes
            // "2.5"); the unit price keeps at least two and at most four decimals (12.3 becomes
            // "12.30"), and neither uses group separators.
            lineRow.Cells[2].AddParagraph(line.Quantity.ToString("0.####", culture) + " " + UnitLabel(line.UnitCode));
            lineRow.Cells[3].AddParagraph(line.UnitPrice.ToString("0.00##", culture) + " " + currency);
            lineRow.Cells[4].AddParagraph(Money(line.NetAmount));
        }
        var totals = section.AddTable();
        // 10.0 + 3.6 + 3.2 = 16.8 cm; the wide empty first column pushes the labels and amounts to
        // the right edge.
        totals.AddColumn(Unit.FromCentimeter(100.0 / 10));
        totals.AddColumn(Unit.FromCentimeter(36.0 / 10));
        totals.AddColumn(Unit.FromCentimeter(32.0 / 10));
        totals.Columns[2].Format.Alignment = ParagraphAlignment.Right;
        totals.TopPadding = 2;
        AddTotal(totals, ExportStrings.Get("EInv_Pdf_Net"), Money(invoice.NetTotal), bold: false);
        // The percent uses "0.##", so 19 shows as "19" and 7.5 as "7.5" inside the localized tax
        // label format.
        AddTotal(totals, string.Format(culture, ExportStrings.Get("EInv_Pdf_TaxFormat"), invoice.TaxPercent.ToString("0.##", culture)), Money(invoice.TaxTotal), bold: false);
        AddTotal(totals, ExportStrings.Get("EInv_Pdf_Gross"), Money(invoice.GrossTotal), bold: true);
        // An exemption note is printed only for tax modes that XRechnung treats as exempt.
        if (XRechnung.IsTaxExempt(invoice.TaxMode))
            section.AddParagraph(XRechnung.ExemptionReason(invoice.TaxMode)).Format.SpaceBefore = "8pt";

        var payment = section.AddParagraph();
        payment.Format.SpaceBefore = "12pt";
        payment.AddFormattedText(ExportStrings.Get("EInv_Pdf_Payment"), TextFormat.Bold);
        if (!string.IsNullOrWhiteSpace(invoice.PaymentTerms)) { payment.AddLineBreak(); payment.AddText(invoice.PaymentTerms.Trim()); }
        // The IBAN line is always printed and is grouped by FormatIban; BIC and account holder
        // appear only when they are set.
        payment.AddLineBreak(); payment.AddText(ExportStrings.Get("EInv_Pdf_Iban") + ": " + FormatIban(invoice.Iban));
        if (!string.IsNullOrWhiteSpace(invoice.Bic)) { payment.AddLineBreak(); payment.AddText(ExportStrings.Get("EInv_Pdf_Bic") + ": " + invoice.Bic.Trim().ToUpperInvariant()); }
        if (!string.IsNullOrWhiteSpace(invoice.AccountHolder)) { payment.AddLineBreak(); payment.AddText(ExportStrings.Get("EInv_Pdf_AccountHolder") + ": " + invoice.AccountHolder.Trim()); }
        // The invoice number doubles as the payment reference.
        payment.AddLineBreak(); payment.AddText(ExportStrings.Get("EInv_Pdf_PaymentReference") + ": " + invoice.InvoiceNumber.Trim());
        var note = section.AddParagraph(ExportStrings.Get("EInv_Pdf_EmbeddedNote"));
        note.Format.SpaceBefore = "14pt";
        note.Format.Font.Size = 8;
        note.Format.Font.Color = Colors.DimGray;

        // The primary footer repeats on every page of the section.
        var footer = section.Footers.Primary.AddParagraph();
        footer.Format.Font.Size = 7.5;
        footer.Format.Font.Color = Colors.DimGray;
        footer.Format.Borders.Top = new Border { Width = 0.5, Color = Colors.LightGray };
        // Seller name first, then only the contact details that are present, joined by middle
        // dots.
        footer.AddText(string.Join(" · ", new[]
        {
            seller.Name.Trim(),
            string.IsNullOrWhiteSpace(seller.ContactName) ? null : ExportStrings.Get("EInv_Pdf_Contact") + ": " + seller.ContactName.Trim(),
            string.IsNullOrWhiteSpace(seller.Phone) ? null : ExportStrings.Get("EInv_Pdf_Phone") + ": " + seller.Phone.Trim(),
            string.IsNullOrWhiteSpace(seller.Email) ? null : ExportStrings.Get("EInv_Pdf_Email") + ": " + seller.Email.Trim()
        }.Where(x => !string.IsNullOrWhiteSpace(x))));
        // Tax number and VAT ID get a second footer line, which is added only when at least one of
        // them is set.
        var taxIds = new[]
        {
            string.IsNullOrWhiteSpace(seller.TaxNumber) ? null : ExportStrings.Get("EInv_Pdf_TaxNumber") + ": " + seller.TaxNumber.Trim(),
            string.IsNullOrWhiteSpace(seller.VatId) ? null : ExportStrings.Get("EInv_Pdf_VatId") + ": " + seller.VatId.Trim()
        }.Where(x => x is not null).ToList();
        if (taxIds.Count > 0)
        {
            footer.AddLineBreak();
            footer.AddText(string.Join(" · ", taxIds));
        }
        footer.AddLineBreak();
        footer.AddText(ExportStrings.Get("EInv_Pdf_Page") + " ");
        // Page and page-count fields are filled in by the renderer, giving "current / total" on
        // every page.
        footer.AddPageField();
        footer.AddText(" / ");
        footer.AddNumPagesField();
        return document;
    }

    /// <summary>
    /// Appends one "label: value" paragraph to the facts cell, with the localized label in grey and
    /// the value in the default color.
    /// </summary>
    private static void AddFact(Cell cell, string labelKey, string value)
    {
        var paragraph = cell.AddParagraph();
        paragraph.Format.SpaceAfter = "1pt";
        paragraph.AddFormattedText(ExportStrings.Get(labelKey) + ": ", new Font { Color = Colors.DimGray });
        paragraph.AddText(value);
    }

    /// <summary>
    /// Adds one row to the totals table; the label goes in the middle column and the amount in the
    /// right-aligned last column.
    /// </summary>
    private static void AddTotal(Table table, string label, string value, bool bold)
    {
        var row = table.AddRow();
        // The bold gross row draws a 0.75 pt rule above it, hidden on the empty first cell so the
        // rule spans only the label and the amount.
        if (bold)
        {
            row.Format.Font.Bold = true;
            row.Borders.Top.Width = 0.75;
            row.Cells[0].Borders.Top.Visible = false;
        }
        row.Cells[1].AddParagraph(label);
        row.Cells[2].AddParagraph(value);
    }

    /// <summary>
    /// Trims both parts and joins the non-blank ones with a space, so "12345" and " City " give
    /// "12345 City"; returns null when both are blank so callers' blank filters drop it.
    /// </summary>
    private static string? Join(string postalCode, string city)
    {
        var value = string.Join(" ", new[] { postalCode, city }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
        return value.Length > 0 ? value : null;
    }

    /// <summary>
    /// A blank code counts as DE, and DE yields no line; any other code is upper-cased and shown as
    /// its RegionInfo display name.
    /// </summary>
    private static string? CountryLine(EInvoiceParty party)
    {
        var code = string.IsNullOrWhiteSpace(party.CountryCode) ? "DE" : party.CountryCode.Trim().ToUpperInvariant();
        if (code == "DE") return null;
        // RegionInfo throws ArgumentException for codes it does not know, and in that case the
        // upper-cased code itself is printed.
        try { return new RegionInfo(code).DisplayName; }
        catch (ArgumentException) { return code; }
    }

    private static string UnitLabel(string unitCode)
    {
        // For example the unit code C62 is looked up under the key EInv_Unit_C62.
        var key = "EInv_Unit_" + unitCode;
        var label = ExportStrings.Get(key);
        // An unmapped unit keeps its raw code.
        return label != key ? label : unitCode;
    }

    /// <summary>
    /// Inserts a space before every fourth character of the normalized IBAN, so a 22-character IBAN
    /// prints as five groups of four and one group of two.
    /// </summary>
    private static string FormatIban(string iban)
    {
        var value = XRechnung.NormalizeIban(iban);
        var builder = new StringBuilder();
        for (var i = 0; i < value.Length; i++)
        {
            if (i > 0 && i % 4 == 0) builder.Append(' ');
            builder.Append(value[i]);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Reads the ICC profile bytes from PDFsharp's own assembly resources and registers them as an
    /// indirect stream object, so that the output intent can reference it.
    /// </summary>
    private static void AddOutputIntent(PdfDocument pdf)
    {
        using var source = typeof(PdfDocument).Assembly.GetManifestResourceStream(SrgbProfileResource) ?? throw new InvalidOperationException("sRGB output profile not available.");
        using var buffer = new MemoryStream();
        source.CopyTo(buffer);
        var profileBytes = buffer.ToArray();
        var profile = new PdfDictionary(pdf);
        pdf.Internals.AddObject(profile);
        profile.CreateStream(profileBytes);
        // /N 3 declares three color components, as in RGB.
        profile.Elements.SetInteger("/N", 3);
        var intent = new PdfDictionary(pdf);
        intent.Elements.SetName("/Type", "/OutputIntent");
        // The subtype names the PDF/A output intent, and the two strings identify the sRGB
        // condition.
        intent.Elements.SetName("/S", "/GTS_PDFA1");
        intent.Elements.SetString("/OutputConditionIdentifier", "sRGB IEC61966-2.1");
        intent.Elements.SetString("/RegistryName", "http://www.color.org");
        intent.Elements.SetString("/Info", "sRGB IEC61966-2.1");
        intent.Elements.SetReference("/DestOutputProfile", profile);
        // Replaces any existing /OutputIntents with a one-element array.
        pdf.Internals.Catalog.Elements["/OutputIntents"] = new PdfArray(pdf, intent);
    }

    private static void EmbedInvoiceXml(PdfDocument pdf, byte[] xml, DateTime timestamp)
    {
        // PDFsharp creates the file specification; it is then looked up below so that the PDF/A-3
        // keys can be added to it.
        pdf.AddEmbeddedFile("factur-x.xml", new MemoryStream(xml));
        // Single throws when no specification or more than one is named factur-x.xml, for example
        // if this method ran twice on the same document.
        var specification = pdf.Internals.GetAllObjects().OfType<PdfFileSpecification>()
            .Single(s => s.Elements.GetString("/F") == "factur-x.xml");
        // /Alternative marks the XML as an equivalent representation of the visible invoice
        // content.
        specification.Elements.SetName("/AFRelationship", "/Alternative");
        specification.Elements.SetString("/Desc", "Factur-X/ZUGFeRD EN 16931");
        var streamHolder = specification.Elements.GetDictionary("/EF")
            ?? throw new InvalidOperationException("Embedded file dictionary missing.");
        // The /EF dictionary's /F entry points at the actual embedded stream, which receives the
        // subtype and the parameters.
        var stream = streamHolder.Elements.GetReference("/F")?.Value as PdfDictionary
            ?? throw new InvalidOperationException("Embedded file stream missing.");
        stream.Elements.SetName("/Subtype", "/text/xml");
        // Reuses an existing /Params dictionary or creates one; either way it is stored back on
        // the stream below.
        var parameters = stream.Elements.GetDictionary("/Params") ?? new PdfDictionary(pdf);
        // /Size is the byte length of the payload, that is the UTF-8 byte count and not the
        // character count.
        parameters.Elements.SetInteger("/Size", xml.Length);
        parameters.Elements.SetDateTime("/CreationDate", timestamp);
        parameters.Elements.SetDateTime("/ModDate", timestamp);
        stream.Elements["/Params"] = parameters;
        // The catalog's /AF array links the document to the attachment; any earlier /AF entry is
        // overwritten.
        pdf.Internals.Catalog.Elements["/AF"] = new PdfArray(pdf, specification.Reference);
    }

    internal static string BuildXmp(PdfDocumentInformation info, DateTime timestamp)
    {
        // Namespace URIs for the XMP envelope, RDF, the PDF/A identification, Dublin Core, the PDF
        // and XMP basic schemas, Factur-X, and the PDF/A extension schema vocabulary.
        XNamespace x = "adobe:ns:meta/", rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#", pdfaid = "http://www.aiim.org/pdfa/ns/id/", dc = "http://purl.org/dc/elements/1.1/", pdf = "http://ns.adobe.com/pdf/1.3/", xmp = "http://ns.adobe.com/xap/1.0/",
            fx = "urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#", pdfaExtension = "http://www.aiim.org/pdfa/ns/extension/", pdfaSchema = "http://www.aiim.org/pdfa/ns/schema#", pdfaProperty = "http://www.aiim.org/pdfa/ns/property#";
        // The timestamp comes from DateTimeOffset.LocalDateTime, so zzz appends the machine's
        // current offset, such as +01:00, after the seconds.
        var text = timestamp.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        // Each schema gets its own rdf:Description with an empty rdf:about; null entries in the
        // content arrays are skipped by LINQ to XML, which is how optional properties are left
        // out.
        static XElement Description(object[] content, XNamespace rdf) =>
            new(rdf + "Description", new XAttribute(rdf + "about", string.Empty), content);
        // Language-alternative property with a single x-default entry, used for dc:title and
        // dc:description.
        static XElement LangAlt(XName name, string value, XNamespace rdf) =>
            new(name, new XElement(rdf + "Alt", new XElement(rdf + "li", new XAttribute(XNamespace.Xml + "lang", "x-default"), value)));
        // One property row of the extension schema, declaring a Text property of the external
        // category.
        static XElement PropertyEntry(string name, string description, XNamespace rdf, XNamespace property) =>
            new(rdf + "li", new XAttribute(rdf + "parseType", "Resource"),
                new XElement(property + "name", name),
                new XElement(property + "valueType", "Text"),
                new XElement(property + "category", "external"),
                new XElement(property + "description", description));
        // Title, author and subject are taken from the info set in Compose; dc:creator holds the
        // author as a one-item rdf:Seq.
        XElement packet = new(x + "xmpmeta",
            new XAttribute(XNamespace.Xmlns + "x", x),
            new XElement(rdf + "RDF",
                new XAttribute(XNamespace.Xmlns + "rdf", rdf),
                Description([
                    new XAttribute(XNamespace.Xmlns + "pdfaid", pdfaid),
                    new XElement(pdfaid + "part", "3"),
                    new XElement(pdfaid + "conformance", "B")], rdf),
                Description([
                    new XAttribute(XNamespace.Xmlns + "dc", dc),
                    new XElement(dc + "format", PdfMimeType),
                    string.IsNullOrEmpty(info.Title) ? null : LangAlt(dc + "title", info.Title!, rdf),
                    string.IsNullOrEmpty(info.Author) ? null : new XElement(dc + "creator", new XElement(rdf + "Seq", new XElement(rdf + "li", info.Author))),
                    string.IsNullOrEmpty(info.Subject) ? null : LangAlt(dc + "description", info.Subject!, rdf)], rdf),
                Description([
                    new XAttribute(XNamespace.Xmlns + "pdf", pdf),
                    new XElement(pdf + "Producer", info.Producer),
                    string.IsNullOrEmpty(info.Keywords) ? null : new XElement(pdf + "Keywords", info.Keywords)], rdf),
                Description([
                    new XAttribute(XNamespace.Xmlns + "xmp", xmp),
                    new XElement(xmp + "CreatorTool", info.Creator),
                    new XElement(xmp + "CreateDate", text),
                    new XElement(xmp + "ModifyDate", text),
                    new XElement(xmp + "MetadataDate", text)], rdf),
                Description([
                    new XAttribute(XNamespace.Xmlns + "fx", fx),
                    new XElement(fx + "DocumentType", "INVOICE"),
                    new XElement(fx + "DocumentFileName", "factur-x.xml"),
                    new XElement(fx + "Version", "1.0"),
                    new XElement(fx + "ConformanceLevel", "EN 16931")], rdf),
                Description([
                    new XAttribute(XNamespace.Xmlns + "pdfaExtension", pdfaExtension),
                    new XAttribute(XNamespace.Xmlns + "pdfaSchema", pdfaSchema),
                    new XAttribute(XNamespace.Xmlns + "pdfaProperty", pdfaProperty),
                    new XElement(pdfaExtension + "schemas", new XElement(rdf + "Bag",
                        new XElement(rdf + "li",
                            new XAttribute(rdf + "parseType", "Resource"),
                            new XElement(pdfaSchema + "schema", "Factur-X PDFA Extension Schema"),
                            new XElement(pdfaSchema + "namespaceURI", fx.NamespaceName),
                            new XElement(pdfaSchema + "prefix", "fx"),
                            new XElement(pdfaSchema + "property", new XElement(rdf + "Seq",
                                PropertyEntry("DocumentFileName", "The name of the embedded XML document", rdf, pdfaProperty),
                                PropertyEntry("DocumentType", "The type of the hybrid document in capital letters, e.g. INVOICE or ORDER", rdf, pdfaProperty),
                                PropertyEntry("Version", "The actual version of the standard applying to the embedded XML document", rdf, pdfaProperty),
                                PropertyEntry("ConformanceLevel", "The conformance level of the embedded XML document", rdf, pdfaProperty))))))], rdf)));
        // The packet ends in w, marking the metadata as writable.
        return "<?xpacket begin=\"\uFEFF\" id=\"" + XmpPacketId + "\"?>\n" + packet
            + "\n<?xpacket end=\"w\"?>";
    }

    /// <summary>
    /// Captures the catalog object number from the trailer's /Root entry; the generation must be 0.
    /// </summary>
    [GeneratedRegex(@"/Root\s+(\d+)\s+0\s+R")]
    private static partial Regex RootReference();

    [GeneratedRegex(@"/Metadata\s+(\d+)\s+0\s+R")]
    private static partial Regex MetadataReference();

    /// <summary>
    /// A classic xref entry: a ten-digit offset, a five-digit generation, and n for in-use or f for
    /// free.
    /// </summary>
    [GeneratedRegex(@"(\d{10}) (\d{5}) ([nf])")]
    private static partial Regex CrossReferenceEntry();

    [GeneratedRegex(@"startxref\s+\d+")]
    private static partial Regex StartXrefValue();

    internal static byte[] ReplaceMetadata(byte[] pdf, string xmp)
    {
        // Latin-1 maps each byte to exactly one char and back, so string indices equal byte
        // offsets and binary stream data survives the round trip.
        var encoding = Encoding.Latin1;
        var text = encoding.GetString(pdf);
        // The last trailer keyword is used, so in a file with several updates the newest trailer
        // decides the root.
        var trailerStart = TrailerStart(text);
        var root = RootReference().Match(text[trailerStart..]);
        if (!root.Success) throw new InvalidOperationException("PDF trailer without root.");
        var catalog = ObjectBody(text, int.Parse(root.Groups[1].Value, CultureInfo.InvariantCulture));
        var metadataReference = MetadataReference().Match(catalog.Text);
        if (!metadataReference.Success) throw new InvalidOperationException("PDF catalog without metadata.");
        var metadataNumber = int.Parse(metadataReference.Groups[1].Value, CultureInfo.InvariantCulture);
        // Start and Stop are the byte range of the current metadata object, including the line
        // breaks after endobj.
        var metadata = ObjectBody(text, metadataNumber);

        var xmlBytes = Encoding.UTF8.GetBytes(xmp);
        // The object keeps its number, so the catalog reference stays valid; /Length is the UTF-8
        // byte count of the packet, while the framing text is Latin-1.
        var newBytes = encoding.GetBytes($"{metadataNumber} 0 obj\n<</Type/Metadata/Subtype/XML/Length {xmlBytes.Length}>>\nstream\n");
        var tail = encoding.GetBytes("\nendstream\nendobj\n");
        var replacement = new byte[newBytes.Length + xmlBytes.Length + tail.Length];
        newBytes.CopyTo(replacement, 0);
        xmlBytes.CopyTo(replacement, newBytes.Length);
        tail.CopyTo(replacement, newBytes.Length + xmlBytes.Length);

        // For example, an old object spanning 900 bytes and a replacement of 1250 bytes give a
        // delta of 350, and every object stored after the old one moves by 350 bytes.
        var delta = replacement.Length - (metadata.Stop - metadata.Start);
        using var stream = new MemoryStream(pdf.Length + Math.Max(0, delta) + 64);
        // Bytes before the old object, the new object, then everything after the old object.
        stream.Write(pdf, 0, metadata.Start);
        stream.Write(replacement);
        stream.Write(pdf, metadata.Stop, pdf.Length - metadata.Stop);
        var rewritten = encoding.GetString(stream.ToArray());
        // Only the xref offsets and startxref change, and both keep their positions in the
        // rewritten text.
        return encoding.GetBytes(ShiftCrossReferences(rewritten, metadata.Start, delta));
    }

    private static int TrailerStart(string text)
    {
        var start = text.LastIndexOf("trailer", StringComparison.Ordinal);
        // Files that use a cross-reference stream instead of a trailer end up here.
        if (start < 0) throw new InvalidOperationException("PDF without classic trailer.");
        return start;
    }

    private static (string Text, int Start, int Stop) ObjectBody(string text, int number)
    {
        // The offset is taken from the xref table and checked against the "N 0 obj" header, so a
        // stale table fails loudly instead of cutting out the wrong bytes.
        var start = ObjectOffset(text, number);
        var expected = number.ToString(CultureInfo.InvariantCulture) + " 0 obj";
        if (string.CompareOrdinal(text, start, expected, 0, expected.Length) != 0)
            throw new InvalidOperationException($"PDF object {number} not at its cross-reference offset.");
        var stop = text.IndexOf("endobj", start, StringComparison.Ordinal);
        if (stop < 0) throw new InvalidOperationException($"PDF object {number} not terminated.");
        // The span ends after the first endobj and any CR or LF characters that follow it, so the
        // replacement also takes the place of those line breaks.
        stop += "endobj".Length;
        while (stop < text.Length && (text[stop] == '\n' || text[stop] == '\r')) stop++;
        return (text[start..stop], start, stop);
    }

    private static int ObjectOffset(string text, int number)
    {
        // Adding 1 moves from the line break to the x; when nothing is found the result is 0,
        // which the check below rejects.
        var xref = text.LastIndexOf("\nxref", StringComparison.Ordinal) + 1;
        var trailer = text.IndexOf("trailer", xref, StringComparison.Ordinal);
        if (xref <= 0 || trailer < 0) throw new InvalidOperationException("PDF without classic cross-reference table.");
        // The lines between the xref keyword and the trailer: subsection headers "first count",
        // each followed by count entry lines.
        var section = text[(xref + 4)..trailer].Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < section.Length; i++)
        {
            var header = section[i].Split(' ');
            var from = int.Parse(header[0], CultureInfo.InvariantCulture);
            var count = int.Parse(header[1], CultureInfo.InvariantCulture);
            // For a header "0 15" and object 7, the entry is the eighth line after the header, and
            // its first ten characters are the byte offset.
            if (number >= from && number < from + count)
                return int.Parse(section[i + 1 + number - from][..10], CultureInfo.InvariantCulture);
            // Together with the loop's own increment, this moves i onto the next subsection
            // header.
            i += count; // skip the entries of this subsection
        }
        throw new InvalidOperationException($"PDF object {number} missing in cross-reference table.");
    }

    private static string ShiftCrossReferences(string text, int after, int delta)
    {
        // Classic xref section: subsection headers "first count", then exactly 20-byte entries;
        // the byte offset is re-encoded with the same ten digits
        var xref = text.LastIndexOf("\nxref", StringComparison.Ordinal) + 1;
        // Subsection headers such as "0 15" do not match the entry pattern, so only entry lines
        // are rewritten.
        var trailer = text.IndexOf("trailer", xref, StringComparison.Ordinal);
        var section = CrossReferenceEntry()
            .Replace(text[xref..trailer], match =>
            {
                // Offsets are parsed as long so the shifted value cannot overflow before
                // formatting.
                var offset = long.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                // Free entries are left alone, because their first field is not a byte offset; the
                // metadata object starts exactly at after, so its own offset stays unchanged.
                if (match.Groups[3].Value == "n" && offset > after) offset += delta;
                return offset.ToString("D10", CultureInfo.InvariantCulture) + " " + match.Groups[2].Value + " " + match.Groups[3].Value;
            });
        // startxref points at the shifted xref section
        var startxref = text.LastIndexOf("startxref", StringComparison.Ordinal);
        // The xref position is read from the already rewritten text, so it already includes the
        // delta.
        var declaredOffset = xref;
        // count: 1 replaces only the first startxref value after the last startxref keyword.
        var tail = StartXrefValue().Replace(text[startxref..],
            "startxref\n" + declaredOffset.ToString(CultureInfo.InvariantCulture), count: 1);
        // Reassembles the text as everything before xref, the rewritten entries, the trailer up to
        // startxref, and the new startxref tail.
        return text[..xref] + section + text[trailer..startxref] + tail;
    }
}
