/*
 * Stamps activity reports with ActivityReportStampingService over a temporary store and an export
 * journal in its own folder, then records an exported PDF. The test follows the number through
 * three stamps. The first report gets sequence 1 and version 1, a second stamp for the same period
 * key keeps the number as version 2, and a report for another period gets the next sequence.
 * Recording writes a journal entry whose file hash is taken over the plain bytes, while the
 * pending copy on disk is encrypted.
 */
using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Reporting;
using GalneRen.Infrastructure.Export;

namespace GalneRen.Tests.Infrastructure;

public sealed class ActivityReportStampingTests
{
    /// <summary>
    /// One case id is shared by every report built here, so repeated stamps describe the same case.
    /// </summary>
    private static readonly Guid CaseId = Guid.NewGuid();

    private static DocumentModel Report(string periodKey)
    {
        var model = new DocumentModel
        {
            DocumentTypeId = "activity-record",
            Title = "Leistungsnachweis",
            Date = new DateOnly(2024, 4, 2),
            ArchiveSubject = new ArchiveSubject(false, CaseId, null, periodKey,
                new DateOnly(2024, 3, 1), new DateOnly(2024, 3, 31), [CaseId], [Guid.NewGuid()]),
        };
        var section = new DocumentSection("Tätigkeiten");
        section.Blocks.Add(new ParagraphBlock("Hausbesuch 60 Minuten"));
        model.Sections.Add(section);
        return model;
    }

    [Fact]
    public async Task Stamp_NumbersPerYear_KeepsTheNumberForALaterVersion_AndRecordsTheCopyEncrypted()
    {
        await using var files = new TempStore();
        var store = await files.OpenAsync();
        var settings = await store.GetSettingsAsync();
        // The verification URL asserted below is built on this base address.
        settings.ServerBaseUrl = "https://org.example/";
        await store.SaveSettingsAsync(settings);
        var journalFolder = Path.Combine(files.Root, "activity-report-exports");
        var journal = new ActivityReportExportJournal(files.Attachments, journalFolder);
        var stamping = new ActivityReportStampingService(journal, store, files.Clock, ActivityReportExportSource.Desktop);

        var first = Report("2024-03");
        var ticket = await stamping.StampAsync(first);
        Assert.True(ActivityReportNumbering.TryParse(ticket.Identification.Number, out var number));
        Assert.Equal((2024, 1), (number.Year, number.Sequence));
        Assert.Equal(1, ticket.Identification.Version);
        Assert.Null(ticket.Identification.PreviousNumber);
        Assert.True(ActivityReportStamp.Verify(first));
        Assert.StartsWith("https://org.example/admin/activity-report-exports/verify?n=", ticket.Identification.VerificationUrl);

        var pdf = Encoding.UTF8.GetBytes("%PDF-1.7 Leistungsnachweis Quellmann");
        await stamping.RecordAsync(ticket, [new ActivityReportExportedFile(ExportFormat.Pdf, "nachweis.pdf", "application/pdf", pdf)]);

        var entry = Assert.Single((await journal.LoadAsync()).Entries);
        Assert.Equal((ticket.Identification.Number, 1), (entry.Number, entry.Version));
        Assert.Equal([CaseId], entry.CaseIds);
        Assert.Equal((int)ActivityReportExportSource.Desktop, entry.Source);
        var file = Assert.Single(entry.Files);
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(pdf)), file.FileSha256);
        // The blob on disk must not equal the plain bytes, yet ReadPendingAsync must return them,
        // so the journal holds an encrypted copy.
        Assert.NotEqual(pdf, await File.ReadAllBytesAsync(file.PendingBlob!));
        Assert.Equal(pdf, await journal.ReadPendingAsync(file.PendingBlob!));
        // No file under the journal folder may contain the report number as UTF-8 text.
        foreach (var path in Directory.EnumerateFiles(journalFolder, "*", SearchOption.AllDirectories))
            Assert.DoesNotContain(ticket.Identification.Number, Encoding.UTF8.GetString(await File.ReadAllBytesAsync(path)));

        var again = await stamping.StampAsync(Report("2024-03"));
        Assert.Equal((ticket.Identification.Number, 2, ticket.Identification.Number),
            (again.Identification.Number, again.Identification.Version, again.Identification.PreviousNumber));

        var april = await stamping.StampAsync(Report("2024-04"));
        Assert.True(ActivityReportNumbering.TryParse(april.Identification.Number, out var next));
        Assert.Equal((number.DeviceCode, 2), (next.DeviceCode, next.Sequence));
    }
}
