/*
 * Tests the export paths through the services the app registers. A documentation is exported to
 * PDF, DOCX, XLSX and JSON and as a password-encrypted package, and address removal is checked
 * during export. A PDF form is filled from a case and signed, and an e-invoice is built from time
 * entries both at and past the pro gate. ProgressReportRequestAsync sets up a new case with a
 * one-section progress documentation and wraps it in an ExportRequest, which two tests reuse with
 * different cleanup options and formats. Output is checked by opening the files with PDFsharp, the
 * OpenXML SDK, ClosedXML or System.Text.Json.
 */
using System.Text;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Security;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Export;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Infrastructure.Export.Rendering;
using GalneRen.Tests.Rendering;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using static GalneRen.Tests.Desktop.Documents.DocumentCases;

namespace GalneRen.Tests.Desktop.Documents;

/// <summary>Exports, the filled case-file form and the e-invoice, through the services the app registers.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class ExportTests : AppServicesTest
{
    /// <summary>The export request for a new case's progress report with one section saying <paramref name="body"/>.</summary>
    private static async Task<ExportRequest> ProgressReportRequestAsync(string body, ExportCleanupOptions cleanup, params ExportFormat[] formats)
    {
        var kase = await NewCaseAsync("Familie Roth");
        var doc = new Documentation { CaseId = kase.Id, Title = "Verlaufsbericht", Type = DocumentationType.Progress, Date = new DateOnly(2024, 2, 1) };
        await Store.Documentations.UpsertAsync(doc);
        await Store.DocumentationSections.UpsertAsync(new DocumentationSection { DocumentationId = doc.Id, Heading = "Verlauf", Body = body });
        // The request carries the standard profile and the case's file number and alias, and
        // Formats decides which files ExportAsync produces.
        return new ExportRequest
        {
            Document = await Get<IExportDocumentBuilder>().BuildDocumentationAsync(doc.Id),
            Profile = ExportProfileCatalog.StandardProfile,
            CaseReference = kase.FileNumber!,
            CaseAlias = kase.Alias,
            Cleanup = cleanup,
            Formats = formats,
        };
    }

    [Fact]
    public async Task A_case_documentation_exports_to_each_format_and_as_a_package_that_opens_with_its_password()
    {
        const string said = "Die Familie hält die Absprachen ein.";
        var request = await ProgressReportRequestAsync(said, ExportCleanupOptions.None,
            ExportFormat.Pdf, ExportFormat.Docx, ExportFormat.Xlsx, ExportFormat.Json);
        var export = Get<IDocumentExportService>();

        // Files are keyed by extension, so ToDictionary throws unless the four formats give four
        // files with distinct extensions.
        var files = (await export.ExportAsync(request)).Files.ToDictionary(f => Path.GetExtension(f.FileName));
        Assert.Contains(said, PdfText.Of(files[".pdf"].Content));
        using (var word = WordprocessingDocument.Open(new MemoryStream(files[".docx"].Content), false))
            Assert.Contains(said, word.MainDocumentPart!.Document.Body!.InnerText);
        using (var book = new XLWorkbook(new MemoryStream(files[".xlsx"].Content)))
            Assert.Contains(book.Worksheets.SelectMany(ws => ws.CellsUsed()), c => c.GetString().Contains("Verlaufsbericht"));
        Assert.Contains(said, JsonDocument.Parse(files[".json"].Content).RootElement.ToString());

        // With an EncryptionPassword set, the same request yields a single package file.
        var package = Assert.Single((await export.ExportAsync(request with { EncryptionPassword = "Hafen-2024" })).Files);
        var unpacked = await Get<IEncryptedExportService>().DecryptAsync(package.Content, "Hafen-2024");
        // Decrypting with the same password returns every exported file plus manifest.json, and
        // both lists are sorted before they are compared.
        Assert.Equal(files.Values.Select(f => f.FileName).Append("manifest.json").Order(), unpacked.Select(f => f.RelativePath).Order());
    }

    [Fact]
    public async Task Address_removal_replaces_an_address_inside_a_sentence_and_keeps_the_words_before_it()
    {
        var request = await ProgressReportRequestAsync("Die Familie wohnt seit Mai im Lindenweg 12, 12345 Musterstadt.",
            new ExportCleanupOptions { RemoveAddress = true }, ExportFormat.Json);

        // With RemoveAddress set, "Lindenweg 12, 12345 Musterstadt" becomes "[Anschrift entfernt]"
        // while the words before it in the sentence stay.
        var json = Assert.Single((await Get<IDocumentExportService>().ExportAsync(request)).Files).Content;

        var text = JsonDocument.Parse(json).RootElement.ToString();
        Assert.Contains("Die Familie wohnt seit Mai im [Anschrift entfernt]", text);
        Assert.DoesNotContain("Lindenweg", text);
    }

    [AvaloniaFact]
    public async Task A_form_is_filled_from_the_case_signed_by_the_practitioner_and_filed_in_the_case_file()
    {
        // The ProfessionalName saved here is the signer name the filed form must carry.
        var settings = await Store.GetSettingsAsync();
        settings.ProfessionalName = "Anna Muster";
        await Store.SaveSettingsAsync(settings);
        var kase = await NewCaseAsync("Familie Quast");
        // The organisation's form, as the template sync stores it.
        await Get<ITemplateService>().ImportPdfFormAsync(SampleFormTemplateGenerator.Create(), "Schweigepflichtentbindung", "consent",
            "Träger", "1.0", SampleFormTemplateGenerator.DefaultMapping(flatten: false));
        // Only the detail's CaseFile view model is kept, and it shows its fill and signature
        // dialogs through replaceable callbacks.
        var caseFile = new CaseDetailViewModel(Store, Get<DesktopBlobPaths>(), Get<IDocumentBlobStore>(),
            Get<AttachmentProtectorProvider>(), Get<IContactActionService>(), kase).CaseFile;
        // The signature callback draws nothing: it marks ink as present, returns the test PNG as
        // the image and signs at once.
        caseFile.ShowSignatureDialog = pad =>
        {
            pad.HasInk = true;
            pad.RenderImage = () => TestImages.Png;
            pad.SignCommand.Execute(null);
            return Task.CompletedTask;
        };
        // The fill callback waits for the form's schema for up to 100 tries of 20 ms, about 2
        // seconds. It then fills the scope field, signs as practitioner and saves.
        caseFile.ShowFillDialog = async fill =>
        {
            await fill.LoadTask;
            for (var i = 0; i < 100 && !fill.SchemaReady; i++) await Task.Delay(20);
            fill.Fields.Single(f => f.FieldName == SampleFormTemplateGenerator.FieldScope).Text = "Schule und Kita";
            await fill.SignAsPractitionerCommand.ExecuteAsync(null);
            Assert.True(fill.HasSignatures);
            await fill.SaveCommand.ExecuteAsync(null);
        };

        // FillFormCommand runs the callbacks, and the saved form becomes the case file's single
        // entry.
        await caseFile.FillFormCommand.ExecuteAsync(null);

        Assert.Equal(Localizer.T("CaseFile_Fill_Saved"), caseFile.Notice);
        var entry = Assert.Single(caseFile.Entries);
        Assert.Equal("Anna Muster", Assert.Single((await Store.StoredDocuments.GetAsync(entry.Id))!.Signatures).SignerName);
        // Signed, the form is flattened: the values and the signature are drawn on the page.
        var filled = (await Get<IDocumentLibrary>().OpenAsync(entry.Id, ExportFormat.Pdf)).Content;
        Assert.Contains("Familie Quast", PdfText.Of(filled));
        Assert.Contains("Schule und Kita", PdfText.Of(filled));
        using var page = PdfReader.Open(new MemoryStream(filled), PdfDocumentOpenMode.Import);
        // An XObject with /Subtype /Image in the page's resources shows that an image was placed
        // on the page.
        var drawn = page.Pages[0].Resources.Elements.GetDictionary("/XObject")!.Elements.Values;
        Assert.Contains(drawn, x => ((PdfDictionary)((PdfReference)x!).Value).Elements.GetName("/Subtype") == "/Image");
    }

    [AvaloniaFact]
    public async Task An_invoice_from_time_entries_stops_at_the_pro_gate_and_beyond_it_renders_to_a_pdf_with_its_xml()
    {
        var kase = await NewCaseAsync("Familie Ost");
        // The institution's name matches the case's ResponsibleAuthority, which is also the
        // agreement's CostBearerName.
        await Store.Institutions.UpsertAsync(new InstitutionReference
        {
            Name = kase.ResponsibleAuthority!, Email = "rechnung@musterstadt.de",
            Address = new Address { Street = "Rathausplatz", HouseNumber = "1", PostalCode = "12345", City = "Musterstadt" },
        });
        var activity = (await ActivityTypeChoices.AllAsync(Store)).First();
        var agreement = new RateAgreement { CaseId = kase.Id, Name = "Fachleistung", CostBearerName = kase.ResponsibleAuthority, StartDate = new DateOnly(2024, 1, 1) };
        await Store.RateAgreements.UpsertAsync(agreement);
        // The rate item prices the first activity type at 60 per hour with exact rounding.
        await Store.ServiceRateItems.UpsertAsync(new ServiceRateItem
        {
            RateAgreementId = agreement.Id, CaseId = kase.Id, ActivityTypeId = activity.Id, Name = "Fachleistungsstunde",
            BillingUnit = BillingUnit.Hour, UnitPrice = 60m, RoundingRule = RoundingRuleKind.Exact,
        });
        // Two entries of 90 minutes make 3 hours, and at 60 per hour that gives the 180.00 the XML
        // check looks for.
        foreach (var day in new[] { 5, 12 })
            await Store.WorkTimeEntries.UpsertAsync(new WorkTimeEntry { CaseId = kase.Id, ActivityTypeId = activity.Id, Date = new DateOnly(2024, 3, day), Minutes = 90 });
        var issuer = new InvoiceIssuerViewModel(Store);
        await issuer.LoadAsync();
        (issuer.Name, issuer.Street, issuer.HouseNumber, issuer.PostalCode, issuer.City) = ("Praxis Muster", "Hafenweg", "3", "20457", "Hamburg");
        (issuer.ContactName, issuer.Phone, issuer.Email) = ("Anna Muster", "040 123456", "praxis@example.org");
        (issuer.TaxNumber, issuer.Iban) = ("22/123/45678", "DE89 3704 0044 0532 0130 00");
        await issuer.SaveAsync();

        var timeTracking = Get<TimeTrackingViewModel>();
        await timeTracking.ActivateAsync();
        timeTracking.PeriodKindIndex = 2;
        await timeTracking.RefreshReportAsync();
        ProFeature? upsell = null;
        // ShowOverride records the feature the gate refuses, and the finally block clears it so
        // later code sees the normal behaviour.
        DesktopProGate.ShowOverride = feature => { upsell = feature; return Task.CompletedTask; };
        try { await timeTracking.CreateEInvoiceCommand.ExecuteAsync(null); }
        finally { DesktopProGate.ShowOverride = null; }
        // The e-invoice command stops at the gate and names ProFeature.EInvoice.
        Assert.Equal(ProFeature.EInvoice, upsell);

        // Beyond the gate: the invoice the dialog builds from the report's draft.
        var exporter = Get<ActivityReportExportService>();
        var request = timeTracking.BuildRequest()!;
        // BuildAsync builds the report from the view's request, and BuildInvoiceDraftAsync turns
        // that report into an invoice draft with amounts.
        var draft = await exporter.BuildInvoiceDraftAsync(await exporter.BuildAsync(request), includeAmounts: true);
        var invoice = new EInvoiceViewModel(Store, Get<IClock>(), draft, kase.Id, request.Period, new InMemoryLeitwegIdStore());
        await invoice.LoadAsync();
        invoice.BuyerReference = "05315-12345-06";
        var saved = new Dictionary<string, byte[]>();
        // DesktopSave.Override keeps each saved file by extension and returns the name as the
        // chosen path, and it is reset in finally.
        DesktopSave.Override = (bytes, name, _) => { saved[Path.GetExtension(name)] = bytes; return Task.FromResult<string?>(name); };
        // The issues are joined into the failure message, so a rejected invoice shows why it was
        // rejected.
        try { Assert.True(await invoice.SaveZugferdAsync(), string.Join("; ", invoice.Issues)); }
        finally { DesktopSave.Override = null; }

        using var pdf = PdfReader.Open(new MemoryStream(saved[".pdf"]), PdfDocumentOpenMode.Import);
        // The catalog's /Names /EmbeddedFiles name array holds pairs of a name and a file spec, so
        // element 1 is the first file spec, whose /EF /F stream is the attachment.
        var names = pdf.Internals.Catalog.Elements.GetDictionary("/Names")!.Elements.GetDictionary("/EmbeddedFiles")!.Elements.GetArray("/Names")!;
        var attachment = (PdfDictionary)((PdfReference)((PdfDictionary)((PdfReference)names.Elements[1]).Value).Elements.GetDictionary("/EF")!.Elements["/F"]!).Value;
        // The attachment's unfiltered stream bytes must equal the saved XML byte for byte.
        Assert.Equal(saved[".xml"], attachment.Stream.UnfilteredValue);
        var xml = Encoding.UTF8.GetString(saved[".xml"]);
        Assert.Contains("Praxis Muster", xml);
        Assert.Contains("180.00", xml);
        Assert.Contains("Fachleistungsstunde", PdfText.Of(saved[".pdf"]));
    }
}
