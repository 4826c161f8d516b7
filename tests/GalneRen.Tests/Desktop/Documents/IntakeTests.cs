/*
 * Tests two ways documents enter the desktop app. A case cover sheet exported as DOCX is loaded,
 * analysed and committed as a new case with its persons. A page image is filed to a case as a PDF,
 * once through the registered scan service, which reports text recognition unavailable, and once
 * with a Tesseract recognizer that makes the page text searchable. PageImageAsync makes that image
 * by rendering one line of text to a PDF and taking the first rasterized image.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using GalneRen.Infrastructure.Export;
using GalneRen.Infrastructure.Export.Rendering;
using PdfSharp.Pdf.IO;
using static GalneRen.Tests.Desktop.Documents.DocumentCases;

namespace GalneRen.Tests.Desktop.Documents;

/// <summary>New cases from a loaded document, and scanned pages filed to a case.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class IntakeTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task A_loaded_cover_sheet_becomes_a_new_case_with_its_persons()
    {
        var source = await NewCaseAsync("Familie Nord",
            new Person { DisplayName = "Sandra Nord", GivenName = "Sandra", FamilyName = "Nord", Role = ParticipantRole.Mother },
            new Person { DisplayName = "Mia Nord", GivenName = "Mia", FamilyName = "Nord", Role = ParticipantRole.Child, IsChild = true, BirthDate = new DateOnly(2016, 5, 3) });
        // The cover sheet is exported from an existing case as one DOCX file, which becomes the
        // import input.
        var sheet = (await Get<ICaseCoverSheetExporter>().ExportAsync(source.Id, new CaseCoverSheetOptions { Formats = [ExportFormat.Docx] })).Files.Single();
        var cases = Get<CasesViewModel>();
        CaseImportWindow? window = null;
        using var opened = Window.WindowOpenedEvent.AddClassHandler<CaseImportWindow>((w, _) => window = w);

        // The command is left running because it finishes only after CommitCommand completes the
        // import window.
        var command = cases.NewCaseFromCoverSheetCommand.ExecuteAsync(null);
        await SettleAsync(() => window is not null);
        var import = (CaseImportViewModel)window!.DataContext!;
        // Error serves as the failure message, so a rejected file shows its reason.
        await import.LoadFileAsync("Aktenvorblatt.docx", sheet.Content);
        Assert.True(import.HasFile, import.Error);
        // Analysing moves to the review step, with Mia Nord among the persons included.
        await import.AnalyzeCommand.ExecuteAsync(null);
        Assert.True(import.IsReviewStep, import.Error);
        Assert.Contains(import.Persons, p => p.DisplayName == "Mia Nord" && p.Include);
        import.Alias = "Familie Nord (neu)";
        import.StartDate = new DateTimeOffset(2024, 4, 1, 0, 0, 0, TimeSpan.Zero);
        await import.CommitCommand.ExecuteAsync(null);
        await command;

        var created = (await Store.GetCasesAsync(includeArchived: true)).Single(c => c.Alias == "Familie Nord (neu)");
        var persons = await Store.GetPersonsForCaseAsync(created.Id);
        Assert.Contains(persons, p => p.DisplayName == "Sandra Nord" && p.Role == ParticipantRole.Mother);
        Assert.Contains(persons, p => p.DisplayName == "Mia Nord" && p.BirthDate == new DateOnly(2016, 5, 3));
        // The loaded cover sheet is filed as the new case's single stored document, and the cases
        // view opens the new case's detail.
        Assert.Single(await Store.GetStoredDocumentsForCaseAsync(created.Id));
        Assert.Equal(created.Id, cases.Detail?.CaseId);
    }

    [AvaloniaFact]
    public async Task A_picked_image_is_filed_to_the_case_as_a_pdf_and_text_recognition_is_reported_unavailable_here()
    {
        var kase = await NewCaseAsync("Familie Brandt");
        // Built over the registered scan service, the view model reports text recognition as
        // unavailable.
        var scan = new CaseFileScanViewModel(Get<ICaseFileScanService>(), kase.Id, "Bescheid");
        Assert.True(scan.ShowOcrUnavailable);

        await scan.AddFilesAsync([new ScanPickedFile("bescheid.png", await PageImageAsync("Bescheid des Jugendamts"))]);
        await scan.ImportCommand.ExecuteAsync(null);

        // The single image becomes a one-page PDF, and OCR is reported as Skipped.
        Assert.Equal((1, CaseFileScanOcrStatus.Skipped), (scan.Result!.PageCount, scan.Result.OcrStatus));
        var stored = Assert.Single(await Store.GetStoredDocumentsForCaseAsync(kase.Id));
        // The title given to the view model becomes the stored document's title.
        Assert.Equal("Bescheid", stored.Title);
        var pdf = await Get<IDocumentBlobStore>().ReadAsync(Assert.Single(stored.Files).BlobName);
        using var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
        Assert.Equal(1, document.PageCount);
    }

    [AvaloniaFact]
    public async Task With_the_tesseract_recognizer_a_scanned_page_is_filed_with_searchable_text()
    {
        var kase = await NewCaseAsync("Familie Brandt");
        // The service is built by hand with TesseractImageTextRecognizer, and with it RunOcr is on
        // before anything sets it.
        var service = new CaseFileScanService(Store, Get<IDocumentBlobStore>(), Get<IClock>(), new TesseractImageTextRecognizer());
        var scan = new CaseFileScanViewModel(service, kase.Id, "Bescheid");
        Assert.True(scan.RunOcr);

        await scan.AddFilesAsync([new ScanPickedFile("bescheid.png", await PageImageAsync("Bescheid des Jugendamts"))]);
        await scan.ImportCommand.ExecuteAsync(null);

        Assert.Equal((CaseFileScanOcrStatus.Recognized, 1), (scan.Result!.OcrStatus, scan.Result.RecognizedPages));
        var stored = Assert.Single(await Store.GetStoredDocumentsForCaseAsync(kase.Id));
        // The recognised text is indexed, so searching "Jugendamts" finds the stored document as a
        // document hit.
        Assert.Contains(await Store.SearchAsync("Jugendamts"), h => h.Kind == SearchKinds.Document && h.EntityId == stored.Id);
    }

    /// <summary>A photographed page: a line of text rendered to PDF and rasterized to PNG.</summary>
    private static async Task<byte[]> PageImageAsync(string line)
    {
        // The line appears in the letter model only as its title.
        var model = new DocumentModel { DocumentTypeId = "letter", Title = line };
        var pdf = new PdfRenderer().Render(model, ExportFormat.Pdf);
        return (await Get<IPdfRasterizer>().RenderPagesAsync(pdf, 1))[0];
    }
}
