/*
 * Builds a case cover sheet from the case data in the store and exports it. Each public method
 * reloads the case, its persons with their phones and e-mails, households, measures and settings
 * through SourceAsync. The composer turns that source into the sheet summary (Collect) and the
 * document model (Compose). ExportAsync renders every distinct requested format with the first
 * renderer that supports it. It can then file those plain renderings in the document library as
 * the next version. When a password is given, it finally replaces the returned files with one
 * encrypted package.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Das Falldeckblatt: sammelt Fall, Personen, Haushalte, Kontakte und Maßnahmen aus dem Speicher,
/// lässt es vom <see cref="CaseCoverSheetComposer"/> setzen, rendert die gewünschten Formate und
/// legt es auf Wunsch in der Akte ab.
/// </summary>
public sealed class CaseCoverSheetExporter : ICaseCoverSheetExporter
{
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly IReadOnlyList<IDocumentRenderer> _renderers;
    private readonly IDocumentLibrary _library;
    /// <summary>
    /// Optional; it is needed only when an export carries an encryption password.
    /// </summary>
    private readonly IEncryptedExportService? _encryption;

    public CaseCoverSheetExporter(IDataStore store, IClock clock, IEnumerable<IDocumentRenderer> renderers,
        IDocumentLibrary library, IEncryptedExportService? encryption = null)
    {
        _store = store;
        _clock = clock;
        // Copied to a list once. Its order decides which renderer wins when several support the
        // same format.
        _renderers = renderers.ToList();
        _library = library;
        _encryption = encryption;
    }

    /// <summary>
    /// Reloads the source on every call and returns only the collected sheet data, without
    /// rendering.
    /// </summary>
    public async Task<CaseCoverSheet> CollectAsync(Guid caseId, CaseCoverSheetOptions options, CancellationToken ct = default)
        => CaseCoverSheetComposer.Collect(await SourceAsync(caseId, options, ct).ConfigureAwait(false), options);

    public async Task<DocumentModel> BuildAsync(Guid caseId, CaseCoverSheetOptions options, CancellationToken ct = default)
        => CaseCoverSheetComposer.Compose(await SourceAsync(caseId, options, ct).ConfigureAwait(false), options);

    /// <summary>
    /// One file per requested format, or a single protected package when a password is given; the
    /// stored record is null unless the sheet is filed in the case file.
    /// </summary>
    public async Task<CaseCoverSheetExportResult> ExportAsync(Guid caseId, CaseCoverSheetOptions options, CancellationToken ct = default)
    {
        // Options are checked here, but SourceAsync itself tolerates null options by falling back
        // to the clock's date.
        ArgumentNullException.ThrowIfNull(options);
        // One source load feeds both Collect and Compose, so the sheet data and the rendered model
        // describe the same snapshot.
        var source = await SourceAsync(caseId, options, ct).ConfigureAwait(false);
        var sheet = CaseCoverSheetComposer.Collect(source, options);
        var model = CaseCoverSheetComposer.Compose(source, options);
        // The invariant culture keeps the date part of the file name the same on every locale.
        var date = source.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        // A pseudonymized sheet must not carry the case's name in its file name either.
        var baseName = sheet.Pseudonymized
            ? CaseCoverSheetComposer.PseudonymizedFileNameTemplate().Replace("{Date}", date, StringComparison.Ordinal)
            : FileNameBuilder.Sanitize($"{model.Title}_{source.Case.Alias}_{date}");

        var files = new List<ExportFile>();
        // Distinct turns a format requested twice into a single file. An empty format list yields
        // no files, yet filing and encryption still run on the empty list.
        foreach (var format in options.Formats.Distinct())
        {
            // A format without a renderer throws here, before anything is filed.
            var renderer = _renderers.FirstOrDefault(r => r.SupportedFormats.Contains(format))
                ?? throw new InvalidOperationException($"No renderer for {format}.");
            files.Add(new ExportFile($"{baseName}.{FileNameBuilder.Extension(format)}", renderer.Render(model, format),
                FileNameBuilder.MimeType(format)));
        }

        StoredDocument? stored = null;
        if (options.SaveToCaseFile)
        {
            // The library files the unencrypted renderings, because encryption happens only
            // afterwards. GeneratedAt is the clock's current time, while ReferenceDate is the
            // sheet's date (the option's date, else today). The version comes from the library per
            // case and document type.
            stored = await _library.SaveAsync(new StoredDocument
            {
                CaseId = caseId,
                DocumentTypeId = CaseCoverSheetComposer.DocumentTypeId,
                Title = model.Title,
                ProfileId = "standard",
                GeneratedAt = _clock.Now,
                Status = DocumentStatusLevel.Final,
                Pseudonymized = sheet.Pseudonymized,
                ReferenceDate = source.Today,
                Version = await _library.GetNextVersionAsync(caseId, CaseCoverSheetComposer.DocumentTypeId, ct).ConfigureAwait(false),
            }, files, null, ct).ConfigureAwait(false);
        }

        // With a password, all rendered files are packaged into one encrypted file named after
        // baseName, and only that package is returned.
        if (!string.IsNullOrEmpty(options.EncryptionPassword))
        {
            var encryption = _encryption ?? throw new InvalidOperationException("No encryption service is registered.");
            files = [encryption.EncryptToFile(files.Select(f => new PackagedFile(f.FileName, f)).ToList(),
                options.EncryptionPassword, baseName)];
        }

        return new CaseCoverSheetExportResult(files, sheet, stored!);
    }

    /// <summary>
    /// Throws KeyNotFoundException when the case does not exist. Phones and e-mails are loaded one
    /// person after another and keyed by person id, so a person id listed twice just overwrites its
    /// entries.
    /// </summary>
    private async Task<CaseCoverSheetSource> SourceAsync(Guid caseId, CaseCoverSheetOptions options, CancellationToken ct)
    {
        var @case = await _store.Cases.GetAsync(caseId, ct).ConfigureAwait(false)
            ?? throw new KeyNotFoundException($"Case {caseId} does not exist.");
        var persons = await _store.GetPersonsForCaseAsync(caseId, ct).ConfigureAwait(false);
        var phones = new Dictionary<Guid, IReadOnlyList<PhoneContact>>();
        var emails = new Dictionary<Guid, IReadOnlyList<EmailContact>>();
        foreach (var person in persons)
        {
            phones[person.Id] = await _store.GetPhonesForPersonAsync(person.Id, ct).ConfigureAwait(false);
            emails[person.Id] = await _store.GetEmailsForPersonAsync(person.Id, ct).ConfigureAwait(false);
        }
        return new CaseCoverSheetSource(
            @case,
            persons,
            await _store.GetHouseholdsForCaseAsync(caseId, ct).ConfigureAwait(false),
            phones,
            emails,
            await _store.GetMeasuresForCaseAsync(caseId, ct).ConfigureAwait(false),
            options?.Date ?? _clock.Today,
            await _store.GetSettingsAsync(ct).ConfigureAwait(false));
    }
}
