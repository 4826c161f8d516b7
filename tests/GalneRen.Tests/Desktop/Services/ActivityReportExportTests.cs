/*
 * Seeds a temporary store with one case and two 90-minute contacts in March 2024, then drives
 * ActivityReportExportService through its whole path. BuildAsync computes the report, and
 * RenderStampedAsync renders a PDF that carries an identification. RecordAsync writes that export
 * into the ActivityReportExportJournal, and RenderAsync renders an unstamped spreadsheet. Format
 * checks look only at the files' leading signature bytes.
 */
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Services;
using GalneRen.Infrastructure.Export;
using GalneRen.Infrastructure.Export.Rendering;
using GalneRen.Tests.Infrastructure;

namespace GalneRen.Tests.Desktop.Services;

/// <summary>The activity report of recorded time, exported as the time tracking view exports it.</summary>
public sealed class ActivityReportExportTests : IAsyncLifetime
{
    /// <summary>
    /// TempStore owns the store folder and is disposed asynchronously after each test.
    /// </summary>
    private readonly TempStore _temp = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _temp.DisposeAsync();

    [Fact]
    public async Task The_report_of_a_month_renders_to_pdf_and_xlsx_and_the_stamped_export_is_recorded()
    {
        var store = await _temp.OpenAsync();
        var kase = new Case { Alias = "Familie Nord", Status = CaseStatus.Active, StartDate = new DateOnly(2024, 1, 1) };
        await store.Cases.UpsertAsync(kase);
        // Two entries, on 5 and 12 March, of 90 minutes each, so the month's total checked below
        // is 2 × 90 = 180.
        foreach (var day in new[] { 5, 12 })
            await store.WorkTimeEntries.UpsertAsync(new WorkTimeEntry
            {
                CaseId = kase.Id, Kind = WorkTimeKind.DirectContact, Date = new DateOnly(2024, 3, day), Minutes = 90,
                StartTime = new TimeOnly(10, 0), EndTime = new TimeOnly(11, 30), ActivityDescription = "Hausbesuch",
            });
        var journal = new ActivityReportExportJournal(_temp.Attachments, Path.Combine(_temp.Root, "activity-report-exports"));
        // The renderer list covers four formats; the stamping service writes into the journal
        // built just above and tags exports with the desktop source.
        var exporter = new ActivityReportExportService(store, _temp.Clock, new DocumentExportBuilder(store, _temp.Clock),
            [new PdfRenderer(), new DocxRenderer(), new SpreadsheetRenderer(), new JsonRenderer()],
            new MemoryBlobStore(), stamping: new ActivityReportStampingService(journal, store, _temp.Clock, ActivityReportExportSource.Desktop));
        // Case scope for this case with a null fourth argument; ReportPeriod.Month(2024, 3) spans
        // March, so both entries fall inside it.
        var request = new ActivityReportRequest(ActivityReportScope.Case, ReportPeriod.Month(2024, 3), kase.Id, null);

        var report = await exporter.BuildAsync(request);
        Assert.Equal(180, report.TotalMinutes);

        var pdf = await exporter.RenderStampedAsync(request, ExportFormat.Pdf);
        // A PDF begins with the bytes %PDF; only this signature is checked, not the layout.
        Assert.Equal("%PDF"u8.ToArray(), pdf.Bytes[..4]);
        Assert.NotNull(pdf.Identification);
        await exporter.RecordAsync(pdf, ActivityReportExportService.FileName(report, "Leistungsnachweis", ExportFormat.Pdf));
        // Recording one stamped export must yield exactly one journal entry, carrying the
        // identification's number and a single .pdf file.
        var entry = Assert.Single((await journal.LoadAsync()).Entries);
        Assert.Equal(pdf.Identification.Number, entry.Number);
        Assert.EndsWith(".pdf", Assert.Single(entry.Files).FileName);

        var xlsx = await exporter.RenderAsync(request, ExportFormat.Xlsx);
        // XLSX is a ZIP container, whose files start with PK.
        Assert.Equal("PK"u8.ToArray(), xlsx[..2]);
    }
}
