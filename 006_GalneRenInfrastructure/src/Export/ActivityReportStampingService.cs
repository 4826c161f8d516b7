using System.Security.Cryptography;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Reporting;

namespace GalneRen.Infrastructure.Export;

/// <summary>Eine gerenderte Fassung eines gestempelten Leistungsnachweises.</summary>
public sealed record ActivityReportExportedFile(ExportFormat Format, string FileName, string MimeType, byte[] Content);

/// <summary>
/// Ein vollzogener, noch nicht protokollierter Stempel: die vergebene Identifikation und der
/// Archivbezug des Dokuments, auf das sie gesetzt wurde.
/// </summary>
public sealed record ActivityReportStampTicket(
    DocumentIdentification Identification,
    string ReportKey,
    ArchiveSubject? Subject,
    bool IsDraft);

/// <summary>
/// Vergibt Nummer, Fassung und Prüfsiegel eines Leistungsnachweises (<see cref="StampAsync"/>)
/// und verbrieft den Export erst mit den erzeugten Bytes (<see cref="RecordAsync"/>).
/// <para>Nummern werden je Gerät und Kalenderjahr fortlaufend vergeben und nie wiederverwendet.
/// Ein erneuter Export desselben Berichts (gleicher Archivbezug) behält die Nummer und erhält
/// die nächste Fassung, die ihre Vorgängerin nennt.</para>
/// </summary>
public sealed class ActivityReportStampingService
{
    private readonly ActivityReportExportJournal _journal;
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly ActivityReportExportSource _source;

    public ActivityReportStampingService(
        ActivityReportExportJournal journal,
        IDataStore store,
        IClock clock,
        ActivityReportExportSource source)
    {
        _journal = journal;
        _store = store;
        _clock = clock;
        _source = source;
    }

    /// <summary>
    /// Stempelt <paramref name="model"/> in place. Die Nummer eines neuen Berichts wird sofort im
    /// Protokoll reserviert; der Exportakt selbst entsteht erst mit <see cref="RecordAsync"/>.
    /// </summary>
    public async Task<ActivityReportStampTicket> StampAsync(DocumentModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);
        var settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
        var subject = model.ArchiveSubject;
        // Without an archive subject the document type and period stand in as the report's key.
        var reportKey = subject?.ReportKey
            ?? $"{model.DocumentTypeId}:{model.PeriodFrom:yyyy-MM-dd}:{model.PeriodTo:yyyy-MM-dd}";
        var exportedAt = _clock.Now;

        string number = string.Empty;
        int version = 1;
        string? previous = null;
        await _journal.UpdateAsync(state =>
        {
            var latest = state.Entries
                .Where(e => string.Equals(e.ReportKey, reportKey, StringComparison.Ordinal))
                .OrderByDescending(e => e.Version)
                .FirstOrDefault();
            if (latest is not null)
            {
                // A later version keeps the number and names the one it replaces; nothing is
                // reserved, so the journal stays as it is.
                number = latest.Number;
                version = latest.Version + 1;
                previous = latest.Number;
                return false;
            }

            if (!ActivityReportNumbering.IsValidDeviceCode(state.DeviceCode))
                state.DeviceCode = ActivityReportNumbering.NewDeviceCode();
            var year = exportedAt.Year;
            state.Sequences.TryGetValue(year, out var last);
            state.Sequences[year] = last + 1;
            number = ActivityReportNumbering.ClientNumber(year, state.DeviceCode!, last + 1);
            return true;
        }, ct).ConfigureAwait(false);

        var identification = ActivityReportStamp.Apply(model, number, version, previous, exportedAt, settings.ServerBaseUrl);
        return new ActivityReportStampTicket(identification, reportKey, subject, model.IsProvisional);
    }

    /// <summary>
    /// Verbrieft den Export: jede Datei wird verschlüsselt zum Hochladen vorgehalten und der
    /// Exportakt mit Nummer, Fassung, Prüfsumme und Archivbezug ins Protokoll geschrieben. Wird
    /// dieselbe Fassung erneut verbrieft, ersetzt eine Datei gleichen Formats die frühere.
    /// </summary>
    public async Task RecordAsync(
        ActivityReportStampTicket ticket,
        IReadOnlyList<ActivityReportExportedFile> files,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(ticket);
        ArgumentNullException.ThrowIfNull(files);

        var recorded = new List<ActivityReportExportJournalFile>();
        try
        {
            foreach (var file in files)
            {
                var extension = Path.GetExtension(file.FileName);
                var pending = await _journal.WritePendingAsync(file.Content,
                    string.IsNullOrEmpty(extension) ? file.Format.ToString().ToLowerInvariant() : extension, ct).ConfigureAwait(false);
                recorded.Add(new ActivityReportExportJournalFile
                {
                    Format = file.Format.ToString(),
                    FileName = file.FileName,
                    MimeType = file.MimeType,
                    Length = file.Content.LongLength,
                    FileSha256 = Convert.ToHexStringLower(SHA256.HashData(file.Content)),
                    PendingBlob = pending,
                });
            }

            var id = ticket.Identification;
            var subject = ticket.Subject;
            var replaced = new List<string>();
            await _journal.UpdateAsync(state =>
            {
                var entry = state.Entries.FirstOrDefault(e =>
                    string.Equals(e.Number, id.Number, StringComparison.Ordinal) && e.Version == id.Version);
                if (entry is null)
                {
                    entry = new ActivityReportExportJournalEntry
                    {
                        Number = id.Number,
                        Version = id.Version,
                        PreviousNumber = id.PreviousNumber,
                        ReportKey = ticket.ReportKey,
                        ExportedAt = id.ExportedAt,
                        ContentSha256 = id.ContentSha256,
                        WorkerScope = subject?.WorkerScope ?? false,
                        CaseId = subject?.CaseId,
                        WorkerId = subject?.WorkerId,
                        PeriodKey = subject?.PeriodKey ?? string.Empty,
                        PeriodStart = subject?.PeriodStart,
                        PeriodEnd = subject?.PeriodEnd,
                        CaseIds = subject?.CaseIds.ToList() ?? [],
                        EntryIds = subject?.EntryIds.ToList() ?? [],
                        IsDraft = ticket.IsDraft,
                        Source = (int)_source,
                    };
                    state.Entries.Add(entry);
                }

                foreach (var file in recorded)
                {
                    var earlier = entry.Files.FindIndex(f => string.Equals(f.Format, file.Format, StringComparison.Ordinal));
                    if (earlier >= 0)
                    {
                        if (entry.Files[earlier].PendingBlob is { } old) replaced.Add(old);
                        entry.Files[earlier] = file;
                    }
                    else
                    {
                        entry.Files.Add(file);
                    }
                }
                return true;
            }, ct).ConfigureAwait(false);

            // A replaced copy is no longer named by the journal, so its body can go.
            foreach (var path in replaced) TryDelete(path);
        }
        catch
        {
            // Nothing points at the copies written so far, so they are removed again.
            foreach (var file in recorded)
                if (file.PendingBlob is { } path) TryDelete(path);
            throw;
        }
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); } catch (IOException) { /* an orphaned copy is never uploaded */ }
    }
}
