/*
 * Checks four case-file services over temporary stores and in-memory blobs. Form filling imports a
 * sample PDF form, prefills it from the case, stores the filled document and revises it, keeping
 * signatures only while the content stays the same. Scanning turns images into one stored PDF
 * whose text comes from a recognizer. Importing reads a Word document built in memory, and the
 * encrypted export must open only with its password.
 */
using DocumentFormat.OpenXml.Packaging;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using GalneRen.Core.Services.CaseImport;
using GalneRen.Infrastructure.Export;
using GalneRen.Infrastructure.Export.Rendering;
using GalneRen.Infrastructure.Import;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GalneRen.Tests.Infrastructure;

public sealed class CaseFileServicesTests
{
    /// <summary>
    /// Returns the same text for any image, so the recognition results are fixed and known to the
    /// assertions.
    /// </summary>
    private sealed class FixedText(string text) : IImageTextRecognizer
    {
        public Task<string> RecognizeAsync(byte[] image, CancellationToken ct = default) => Task.FromResult(text);
    }

    [Fact]
    public async Task FormFill_FilesTheCaseValues_AndARevisionWithNewContentDropsTheSignatures()
    {
        await using var files = new TempStore();
        var store = await files.OpenAsync();
        var blobs = new MemoryBlobStore();
        var templates = new TemplateService(store, blobs);
        var library = new DocumentLibrary(store, blobs, files.Clock);
        var filler = new CaseFileFormFiller(store, templates, library, files.Clock);
        var family = new Case { Alias = "Familie Quellmann", FileNumber = "AZ-17" };
        await store.Cases.UpsertAsync(family);
        var template = await templates.ImportPdfFormAsync(SampleFormTemplateGenerator.Create(), "Entbindung", "consent", "Träger",
            "1.0", SampleFormTemplateGenerator.DefaultMapping(flatten: false));

        // The form is read with values already taken from the case, and the practitioner's
        // signature field is reported as bound to a signature.
        var schema = await filler.GetFormAsync(family.Id, template);
        Assert.Equal("Familie Quellmann", schema.Fields.Single(f => f.FieldName == SampleFormTemplateGenerator.FieldCaseAlias).Value);
        Assert.True(schema.Fields.Single(f => f.FieldName == SampleFormTemplateGenerator.FieldSignaturePractitioner).IsSignatureBound);

        var request = new CaseFileFillRequest(family.Id, template, "Entbindung Schule", [],
            new Dictionary<string, string> { [SampleFormTemplateGenerator.FieldScope] = "Schule" });
        var stored = await filler.FillAsync(request);
        // The fingerprint stored with the fill must equal the one computed from the same request.
        Assert.Equal(await filler.GetContentFingerprintAsync(request), stored.TemplateFill!.DataFingerprint);
        // Reading the fields back from the stored PDF shows both the alias taken from the case and
        // the entered scope.
        var values = PdfFormFiller.ReadValues((await library.OpenAsync(stored.Id, ExportFormat.Pdf)).Content);
        Assert.Equal(("Familie Quellmann", "Schule"),
            (values[SampleFormTemplateGenerator.FieldCaseAlias], values[SampleFormTemplateGenerator.FieldScope]));

        // Signing the unchanged content keeps it; changing the content afterwards drops the signature.
        var signature = new CapturedSignature("Ria Quellmann", DocumentSignerRole.Guardian, files.Clock.Now, TestImages.Png);
        // A revision draft of unchanged content reports no data change, so adding a signature
        // raises the version by one and keeps that one signature.
        var draft = await filler.GetRevisionAsync(stored);
        Assert.False(draft.DataChanged);
        var signed = await filler.ReviseAsync(stored, draft.ToRequest([signature]));
        Assert.Equal((stored.Version + 1, 1), (signed.Version, signed.Signatures.Count));
        // The with expression keeps the revision request as it is apart from a new scope value.
        var changed = (await filler.GetRevisionAsync(signed)).ToRequest() with
        {
            FieldValues = new Dictionary<string, string> { [SampleFormTemplateGenerator.FieldScope] = "Schule und Kita" },
        };
        // A field changed after signing is reported as discarding the signatures before
        // ReviseAsync runs; the new revision then has none and points back to the signed one.
        Assert.True((await filler.CheckRevisionAsync(signed, changed)).WillDiscardSignatures);
        var revised = await filler.ReviseAsync(signed, changed);
        Assert.Equal((signed.Id, 0), (revised.TemplateFill!.PreviousDocumentId!.Value, revised.Signatures.Count));
    }

    [Fact]
    public async Task Scan_FilesThePagesAsOnePdfInTheChosenSection_WithSearchableText()
    {
        await using var files = new TempStore();
        var store = await files.OpenAsync();
        var family = new Case { Alias = "Familie Brandt" };
        await store.Cases.UpsertAsync(family);
        var scan = new CaseFileScanService(store, new MemoryBlobStore(), files.Clock, new FixedText("Bescheid des Jugendamts"));

        var result = await scan.ImportScanAsync(family.Id, [new ScannedPage(TestImages.Png), new ScannedPage(TestImages.Png, RotationDegrees: 90)],
            new CaseFileScanOptions("Hilfebescheid", CaseFileSection.ContractsAndConsents));

        // Two pages, the second rotated by 90 degrees, give one document of two pages, with both
        // recognized by the fixed recognizer.
        Assert.Equal((2, CaseFileScanOcrStatus.Recognized, 2), (result.PageCount, result.OcrStatus, result.RecognizedPages));
        var stored = Assert.Single(await store.GetStoredDocumentsForCaseAsync(family.Id));
        Assert.Equal((CaseFileScanTypes.Contract, "Hilfebescheid"), (stored.DocumentTypeId, stored.Title));
        // The recognized text is indexed, so a full-text search finds the stored document.
        Assert.Contains(await store.SearchAsync("Jugendamts"), h => h.Kind == SearchKinds.Document && h.EntityId == stored.Id);
        // An empty page list is refused with CaseFileOperationException.
        await Assert.ThrowsAsync<CaseFileOperationException>(() =>
            scan.ImportScanAsync(family.Id, [], new CaseFileScanOptions()));
    }

    [Fact]
    public async Task ImportReader_ReadsWordParagraphsAndTables_AndRefusesOldWordFiles()
    {
        using var docx = new MemoryStream();
        // The inner using disposes the Word document, which writes the package into the stream
        // before ToArray reads it.
        using (var word = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var body = new W.Body(
                new W.Paragraph(new W.Run(new W.Text("Deckblatt Familie Brandt"))),
                new W.Table(new W.TableRow(
                    new W.TableCell(new W.Paragraph(new W.Run(new W.Text("Mutter")))),
                    new W.TableCell(new W.Paragraph(new W.Run(new W.Text("Anna Brandt")))))));
            word.AddMainDocumentPart().Document = new W.Document(body);
        }
        var reader = new CaseImportDocumentReader(new DocumentTextExtractor(new FixedText(""), new PdfiumRasterizer()));

        var read = await reader.ReadAsync(docx.ToArray(), "deckblatt.docx");
        Assert.True(read.Success);
        Assert.Equal("Deckblatt Familie Brandt", read.Document!.Blocks[0].Text);
        // The paragraph becomes the first block and the table the second, read as rows of cell
        // texts: here one row of two cells.
        Assert.Equal(["Mutter", "Anna Brandt"], read.Document.Blocks[1].Table!.Rows.Single());
        // Six bytes under a .doc name are answered with LegacyWordNotSupported instead of a read.
        var old = await reader.ReadAsync([0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1], "akte.doc");
        Assert.Equal(CaseImportReadError.LegacyWordNotSupported, old.Error);
    }

    [Fact]
    public async Task EncryptedPackage_OpensOnlyWithItsPassword()
    {
        var service = new EncryptedExportService();
        var package = service.Encrypt([new PackagedFile("Berichte/bericht.pdf", new ExportFile("bericht.pdf", "%PDF-1.7"u8.ToArray(), "application/pdf"))],
            "Kennwort-2024", "AZ-17");

        var opened = Assert.Single(await service.DecryptAsync(package.Content, "Kennwort-2024"));
        Assert.Equal(("Berichte/bericht.pdf", "%PDF-1.7"), (opened.RelativePath, System.Text.Encoding.ASCII.GetString(opened.File.Content)));
        // A wrong password makes decryption throw CryptographicException instead of returning
        // content.
        await Assert.ThrowsAsync<System.Security.Cryptography.CryptographicException>(() => service.DecryptAsync(package.Content, "falsch"));
    }
}
