/*
 * Turns an editor draft into a stored case document and keeps the blob store in step with it.
 * SaveAsync first loads and revision-checks an existing document, then builds a RichNote from the
 * draft blocks, writing new drawings to blobs and collecting every drawing's PNG bytes.
 * RenderAsync produces the PDF and the DOCX from that note, pseudonymizing names when asked, and
 * the record is upserted with both files. Blobs written during a failed save are deleted again.
 * After a successful save, the previous renderings and any drawings the note no longer holds are
 * deleted on a best-effort basis.
 */
using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Speichert eine Notiz aus dem Notizeditor als Dokument des Falls: die Blöcke als Quelltext
/// (<see cref="RichNoteSerializer"/>), jede neue Zeichnung als Bild- und Strichdatei in der
/// Dokumentablage und dazu eine PDF- und eine DOCX-Fassung zum Öffnen und Teilen. Eine bestehende
/// Notiz wird nur überschrieben, wenn sie seit dem Öffnen unverändert ist (<see cref="RichNoteRevision"/>).
/// </summary>
public sealed class RichNoteService : IRichNoteService
{
    private readonly IDataStore _store;
    private readonly IDocumentBlobStore _blobs;
    private readonly IClock _clock;
    private readonly IReadOnlyList<IDocumentRenderer> _renderers;
    private readonly IPseudonymizationService? _pseudonymizer;

    public RichNoteService(IDataStore store, IDocumentBlobStore blobs, IClock clock,
        IEnumerable<IDocumentRenderer> renderers, IPseudonymizationService? pseudonymizer = null)
    {
        _store = store;
        _blobs = blobs;
        _clock = clock;
        // The renderers are copied once into a list, so RenderAsync searches the same fixed set on
        // every call.
        _renderers = renderers.ToList();
        _pseudonymizer = pseudonymizer;
    }

    public async Task<StoredDocument> SaveAsync(RichNoteDraft draft, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(draft);
        StoredDocument? existing = null;
        // A draft with a DocumentId must match a stored document. The conflict check runs only
        // when the draft carries a BaseRevision; without one, the stored note is overwritten
        // unconditionally.
        if (draft.DocumentId is { } id)
        {
            existing = await _store.StoredDocuments.GetAsync(id, ct).ConfigureAwait(false)
                ?? throw new RichNoteMissingException();
            if (draft.BaseRevision is { } baseRevision
                && !string.Equals(baseRevision, RichNoteRevision.For(existing), StringComparison.Ordinal))
                throw new RichNoteConflictException();
        }

        var note = new RichNote();
        // Maps blob name to PNG bytes for every drawing in the note; RenderAsync embeds images
        // from this map.
        var images = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        // Every blob created during this save, so the catch below can delete them if rendering or
        // storing fails.
        var written = new List<string>();
        foreach (var block in draft.Blocks)
        {
            switch (block)
            {
                case RichNoteDraftText text:
                    note.Blocks.Add(new RichNoteTextBlock { Text = text.Text });
                    break;
                // This case is tested before the next one, so an unchanged drawing with a stored
                // block is reused even if PNG bytes came along. Drafts that match neither ink
                // case, such as a changed drawing with empty PNG bytes, add nothing to the note.
                case RichNoteDraftInk { IsUnchanged: true, Existing: { } kept }:
                    // An untouched drawing keeps its files; they must still be on this device.
                    try
                    {
                        images[kept.ImageBlobName] = await _blobs.ReadAsync(kept.ImageBlobName, ct).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException)
                    {
                        // The read serves two purposes: it supplies the image for rendering and
                        // proves the kept file still exists.
                        throw new RichNoteAssetMissingException(kept.ImageBlobName);
                    }
                    note.Blocks.Add(kept);
                    break;
                // A new or edited drawing gets fresh blobs: the PNG always, the strokes JSON only
                // when strokes are present.
                case RichNoteDraftInk { Png: { Length: > 0 } png } ink:
                    var image = await _blobs.WriteAsync(png, "png", ct).ConfigureAwait(false);
                    written.Add(image);
                    images[image] = png;
                    string? strokes = null;
                    if (ink.Strokes is { } s)
                    {
                        strokes = await _blobs.WriteAsync(Encoding.UTF8.GetBytes(RichNoteSerializer.SerializeStrokes(s)), "json", ct)
                            .ConfigureAwait(false);
                        written.Add(strokes);
                    }
                    note.Blocks.Add(new RichNoteInkBlock { ImageBlobName = image, StrokesBlobName = strokes, Width = ink.Width, Height = ink.Height });
                    break;
            }
        }

        // An existing document is updated in place. A new one starts as free text with the
        // "standard" profile.
        var document = existing ?? new StoredDocument
        {
            CaseId = draft.CaseId,
            AppointmentId = draft.AppointmentId,
            DocumentTypeId = DocumentTypeCatalog.FreeText,
            ProfileId = "standard",
        };
        // Both values are captured before Files and SourceText are overwritten below, because the
        // cleanup after the upsert needs the old file blobs and old ink blocks.
        var previousFiles = document.Files.ToList();
        var previousSource = existing?.SourceText;
        document.Title = draft.Title;
        document.Pseudonymized = draft.Pseudonymize;
        document.SourceText = RichNoteSerializer.Serialize(note);
        document.ExtractedText = RichNoteSerializer.PlainText(note);
        document.GeneratedAt = _clock.Now;
        document.Status = DocumentStatusLevel.Final;
        // The version is bumped only when an existing note is overwritten; a new note keeps its
        // initial version.
        if (existing is not null) document.Version++;

        try
        {
            // The PDF comes first: it is the file a row opens; the DOCX goes beside it.
            var files = new List<StoredDocumentFile>();
            foreach (var format in new[] { ExportFormat.Pdf, ExportFormat.Docx })
            {
                var bytes = await RenderAsync(document, note, images, format, ct).ConfigureAwait(false);
                var extension = FileNameBuilder.Extension(format);
                var blob = await _blobs.WriteAsync(bytes, extension, ct).ConfigureAwait(false);
                written.Add(blob);
                // The file name is the sanitized title plus the format extension. The hash is the
                // lower-case hex SHA-256 of the rendered bytes.
                files.Add(new StoredDocumentFile
                {
                    Format = format,
                    FileName = FileNameBuilder.Sanitize(document.Title) + "." + extension,
                    BlobName = blob,
                    MimeType = FileNameBuilder.MimeType(format),
                    SizeBytes = bytes.LongLength,
                    ContentSha256 = Convert.ToHexStringLower(SHA256.HashData(bytes)),
                });
            }
            document.Files = files;
            await _store.StoredDocuments.UpsertAsync(document, ct).ConfigureAwait(false);
        }
        catch
        {
            // Nothing names the files written for this save, so they go again.
            foreach (var blob in written) await TryDeleteAsync(blob).ConfigureAwait(false);
            // Rethrowing keeps the original exception for the caller once the new blobs have been
            // removed.
            throw;
        }

        // The earlier rendering is replaced; drawings the note no longer holds are removed.
        var inUse = note.Blocks.OfType<RichNoteInkBlock>()
            .SelectMany(b => new[] { b.ImageBlobName, b.StrokesBlobName }).OfType<string>().ToHashSet(StringComparer.Ordinal);
        // Old blobs are deleted only after the upsert succeeds, so a failed save never leaves the
        // stored record pointing at missing files.
        foreach (var file in previousFiles) await TryDeleteAsync(file.BlobName).ConfigureAwait(false);
        // Example: the old note held drawings A and B, and B came back unchanged. B's names are in
        // inUse and survive, while A's image and strokes are deleted.
        if (previousSource is not null)
            foreach (var old in RichNoteSerializer.Parse(previousSource).InkBlocks)
                foreach (var blob in new[] { old.ImageBlobName, old.StrokesBlobName }.OfType<string>())
                    if (!inUse.Contains(blob)) await TryDeleteAsync(blob).ConfigureAwait(false);
        return document;
    }

    private async Task<byte[]> RenderAsync(StoredDocument document, RichNote note, IReadOnlyDictionary<string, byte[]> images,
        ExportFormat format, CancellationToken ct)
    {
        // The image lookup returns null for a drawing missing from the map.
        var model = RichNoteDocumentBuilder.Build(document.Title, note,
            ink => images.TryGetValue(ink.ImageBlobName, out var png) ? png : null, _clock.Today);
        // Pseudonymization happens only when the document asks for it, a pseudonymizer is
        // registered and the document belongs to a case.
        if (document.Pseudonymized && _pseudonymizer is not null && document.CaseId is { } caseId)
        {
            var people = await _store.GetPersonsForCaseAsync(caseId, ct).ConfigureAwait(false);
            model = _pseudonymizer.Apply(model, new ExportCleanupOptions { PseudonymizeNames = true }, people, []);
        }
        // The first registered renderer that lists the format wins. If none does, the exception
        // inside SaveAsync triggers cleanup of the blobs written so far.
        var renderer = _renderers.FirstOrDefault(r => r.SupportedFormats.Contains(format))
            ?? throw new InvalidOperationException($"No {format} renderer is registered.");
        return renderer.Render(model, format);
    }

    /// <summary>
    /// Swallows only I/O and access errors; any other exception from the delete still propagates.
    /// </summary>
    private async Task TryDeleteAsync(string blob)
    {
        try
        {
            await _blobs.DeleteAsync(blob).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A stray file is unreferenced and harmless.
        }
    }
}
