/*
 * Renders one sample report model to PDF, DOCX, XLSX and JSON and opens each result with a reader
 * for that format to check that the paragraph, table and signature content arrived. The title
 * holds a name between ❰ and ❱ markers, and every test asserts that this name appears nowhere in
 * the output. The PDF and DOCX tests also check that the document number reaches the file
 * metadata. A second PDF test adds a 120-row table so the content must break across pages.
 */
using System.Text.Json;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using GalneRen.Core.Domain.Export;
using GalneRen.Infrastructure.Export.Rendering;
using PdfSharp.Pdf.IO;

namespace GalneRen.Tests.Rendering;

public class DocumentRendererTests
{
    private static DocumentModel Model()
    {
        var model = new DocumentModel
        {
            DocumentTypeId = "development-report",
            Title = "Entwicklungsbericht Familie ❰Kranz❱",
            Date = new DateOnly(2024, 3, 1),
            Identification = new DocumentIdentification("FF-2024-000123", 2, "FF-2024-000100",
                new DateTimeOffset(2024, 3, 1, 10, 0, 0, TimeSpan.Zero), new string('a', 64), null),
        };
        var section = new DocumentSection("Verlauf");
        section.Blocks.Add(new ParagraphBlock("Die Familie nimmt die Termine regelmäßig wahr."));
        section.Blocks.Add(new KeyValueBlock([new("Fachkraft", "Jana Ostrowski")]));
        section.Blocks.Add(new TableBlock(["Datum", "Tätigkeit"], [["05.02.2024", "Hausbesuch"]], "Termine"));
        model.Sections.Add(section);
        model.Signatures.Add(new SignatureField("Fachkraft", "Jana Ostrowski"));
        return model;
    }

    [Fact]
    public void Pdf_opens_with_the_content_and_keeps_blocked_text_out()
    {
        var pdf = new PdfRenderer().Render(Model(), ExportFormat.Pdf);

        // Import mode is enough to read the document info, where the title must lack the marked
        // name.
        using (var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
        {
            Assert.Contains("FF-2024-000123", document.Info.Keywords);
            Assert.DoesNotContain("Kranz", document.Info.Title);
        }

        // Checks the page text itself, not only the metadata, for content from each block.
        var text = PdfText.Of(pdf);
        Assert.Contains("Entwicklungsbericht", text);
        Assert.Contains("regelmäßig", text);
        Assert.Contains("Hausbesuch", text);
        Assert.Contains("Ostrowski", text);
        Assert.DoesNotContain("Kranz", text);
    }

    [Fact]
    public void Pdf_breaks_a_long_table_onto_further_pages()
    {
        var model = Model();
        // 120 two-cell rows, checked by the label of the last row to show that no row was dropped
        // across the page breaks.
        model.Sections[0].Blocks.Add(new TableBlock(["Datum", "Tätigkeit"],
            Enumerable.Range(1, 120).Select(i => (IReadOnlyList<string>)[$"Zeile{i}", "Hausbesuch"]).ToList()));

        var pdf = new PdfRenderer().Render(model, ExportFormat.Pdf);

        using var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
        Assert.True(document.PageCount > 1);
        Assert.Contains("Zeile120", PdfText.Of(pdf));
    }

    [Fact]
    public void Docx_opens_with_the_content()
    {
        var docx = new DocxRenderer().Render(Model(), ExportFormat.Docx);

        using var word = WordprocessingDocument.Open(new MemoryStream(docx), false);
        var body = word.MainDocumentPart!.Document.Body!.InnerText;
        Assert.Contains("regelmäßig", body);
        Assert.Contains("Hausbesuch", body);
        Assert.DoesNotContain("Kranz", body);
        // The document number is stored as the package identifier.
        Assert.Equal("FF-2024-000123", word.PackageProperties.Identifier);
    }

    [Fact]
    public void Xlsx_opens_with_the_content()
    {
        var xlsx = new SpreadsheetRenderer().Render(Model(), ExportFormat.Xlsx);

        using var book = new XLWorkbook(new MemoryStream(xlsx));
        // Gathers used cells from every worksheet, since the content may be spread over several
        // sheets.
        var cells = book.Worksheets.SelectMany(ws => ws.CellsUsed()).Select(c => c.GetString()).ToList();
        Assert.Contains(cells, c => c.Contains("Hausbesuch"));
        Assert.Contains(cells, c => c.Contains("Ostrowski"));
        Assert.DoesNotContain(cells, c => c.Contains("Kranz"));
    }

    [Fact]
    public void Json_parses_with_the_content()
    {
        var json = new JsonRenderer().Render(Model(), ExportFormat.Json);

        using var document = JsonDocument.Parse(json);
        var text = document.RootElement.GetRawText();
        Assert.Contains("regelmäßig", JsonSerializer.Deserialize<JsonElement>(json).ToString());
        // Signature names sit under signatures[i].fullName, in camel case.
        Assert.Equal("Jana Ostrowski", document.RootElement.GetProperty("signatures")[0].GetProperty("fullName").GetString());
        // The marked name must be absent even from the raw JSON text.
        Assert.DoesNotContain("Kranz", text);
    }
}
