/*
 * Turns an export request into finished files. The profile's presentation settings are applied
 * first, then the edited text and any pseudonymization. For activity records an optional stamp
 * ticket is taken next. Each distinct format is then rendered, either by the profile's template or
 * by the first renderer that supports it. The files come back loose, zipped, or encrypted as one
 * file, with an optional JSON manifest. BuildZipFile writes archives in the scratch space under a
 * temporary name and moves them to a final path only after writing has finished.
 */
using System.Globalization;
using System.Text.Json;
using System.IO.Compression;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Security;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Export;
using GalneRen.Infrastructure.Security;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Kombiniert die Berichtsdaten mit Profil, Pseudonymisierung, Rendering und (optionaler) Paketierung /
/// Verschlüsselung zu einem fertigen <see cref="ExportResult"/>. Jeder Renderer erzeugt nur eine Datei;
/// mehrere Formate liegen somit als getrennte Dateien im Ergebnis – pro Rohformat nutzbar, ohne Archiv.
/// </summary>
public sealed class DocumentExportService : IDocumentExportService
{
    /// <summary>
    /// Materialized once from the injected sequence so the lookup per format can run repeatedly;
    /// registration order decides which renderer wins when several support the same format.
    /// </summary>
    private readonly IReadOnlyList<IDocumentRenderer> _renderers;
    private readonly IPseudonymizationService _pseudo;
    private readonly IEncryptedExportService _encryption;
    private readonly ITemplateService _templates;
    private readonly IClock _clock;
    private readonly IAppInfo _appInfo;
    private readonly ScratchSpace _scratch;
    /// <summary>
    /// Optional; when null no stamp ticket is ever requested and the result carries no
    /// identification.
    /// </summary>
    private readonly ActivityReportStampingService? _stamping;

    public DocumentExportService(IEnumerable<IDocumentRenderer> renderers, IPseudonymizationService pseudo,
        IEncryptedExportService encryption, ITemplateService templates,
        IClock clock, IAppInfo appInfo, ISecureWorkspace? workspace = null,
        ActivityReportStampingService? stamping = null)
    {
        _stamping = stamping;
        _renderers = renderers.ToList();
        _pseudo = pseudo;
        _encryption = encryption;
        _templates = templates;
        _clock = clock;
        _appInfo = appInfo;
        // Scratch files for archives go into the secure workspace when one is injected; with null
        // the ScratchSpace decides the location itself.
        _scratch = new ScratchSpace(workspace);
    }

    /// <summary>
    /// Übersetzt das Exportprofil in die Präsentation des Dokuments, bevor es gerendert wird: ob ein
    /// Deckblatt vorgesetzt wird, welche Unterschriftenfelder dargestellt werden und ob das Logo erscheint.
    /// </summary>
    private static void ApplyProfilePresentation(DocumentModel model, ExportProfile profile,
        IReadOnlyList<CapturedSignature> signatures)
    {
        model.ShowCoverPage = profile.CoverPage;
        DocumentSignatureBlock.Apply(model, signatures, profile.SignatureFields);
        if (!profile.IncludeLogo && model.Branding is not null)
            model.Branding.LogoPng = null;
    }

    public async Task<ExportResult> ExportAsync(ExportRequest request, CancellationToken ct = default)
    {
        var profile = request.Profile;
        // A cleanup setting on the request overrides the profile's default completely rather than
        // being merged with it.
        var cleanup = request.Cleanup ?? profile.DefaultCleanup;
        var document = request.Document;

        // Der Aktenname darf dem Bericht nicht untergehen: ist er noch nicht eingetragen, kommt er aus der Akte.
        if (string.IsNullOrWhiteSpace(document.Metadata.CaseAlias) && !string.IsNullOrWhiteSpace(request.CaseAlias))
            document.Metadata.CaseAlias = request.CaseAlias;

        // This assigns into request.Document directly, so the caller's model is changed even if
        // the export later throws.
        ApplyProfilePresentation(document, profile, request.Signatures);

        // Das bearbeitete Berichtsfeld hat Vorrang: der überarbeitete Text tritt an die Stelle der Dokumentkörper.
        if (!string.IsNullOrWhiteSpace(document.EditedText))
            ReportText.ApplyEdited(document);

        // Pseudonymization may return a different model; every later step, including stamping and
        // rendering, works on the reduced document.
        if (cleanup.AnyReduction)
            document = _pseudo.Apply(document, cleanup, request.People ?? Array.Empty<Core.Domain.Person>(), request.Addresses ?? Array.Empty<string>());

        // Stempel zuerst vergeben, damit Bericht, Manifest und Protokoll dieselbe Kennung tragen.
        ActivityReportStampTicket? ticket = _stamping is null || request.IsPreview || document.DocumentTypeId != "activity-record"
            ? null
            : await _stamping.StampAsync(document, ct).ConfigureAwait(false);

        // Distinct keeps the first occurrence order, so the same format requested twice yields one
        // file; produced[i] and manifestDocs[i] line up with formats[i], which the stamping loop
        // below relies on.
        var formats = (request.Formats ?? profile.Formats).Distinct().ToList();
        // Version 0 or any negative request becomes 1, so file names and manifest never carry a
        // version below 1.
        var version = Math.Max(1, request.Version);

        string docType = string.IsNullOrEmpty(document.DocumentTypeId) ? "dokument" : document.DocumentTypeId;
        string typeLabel = string.IsNullOrWhiteSpace(document.Metadata.DocumentTypeLabel)
            // Einer freien Dokumentart ist die Kennung nicht anzusehen; ihr lesbarer Name ist der Aktenhaltung wichtig.
            ? DocumentTypeCatalog.DisplayName(docType)
            : document.Metadata.DocumentTypeLabel.Trim();
        var context = new FileNameBuilder.Context(request.CaseReference, request.CaseAlias, typeLabel,
            document.Date, document.PeriodFrom, document.PeriodTo,
            request.WorkerInitials, request.ProviderCode, version);

        // Eine Vorlage des Profils ersetzt den Renderer des gleichen Formats.
        DocumentTemplate? template = profile.TemplateId is { } templateId
            ? await _templates.GetAsync(templateId, ct)
            : null;

        // Die Vorlage bestimmt, in welchem Format sie das Dokument ausgibt.
        ExportFormat? templateFormat = template?.OutputFormat
            ?? (profile.TemplateId is not null ? ExportFormat.Zip : null);
        TemplateFillRecord? fillRecord = null;

        var produced = new List<ExportFile>();
        var manifestDocs = new List<ExportManifestDocument>();
        foreach (var format in formats)
        {
            byte[] content;
            // Only the one format equal to templateFormat goes through the template; all other
            // requested formats still use the regular renderers.
            if (profile.TemplateId is { } activeTemplate && templateFormat == format)
            {
                // Der Füllnachweis hält fest, welche Vorlage in welcher Fassung verwendet wurde.
                if (template is not null)
                {
                    // The fill record and the template metadata are set only when the template was
                    // actually loaded, so fillRecord stays null for a missing template.
                    fillRecord = TemplateFillRecord.From(template, _clock.Now);
                    document.Metadata.TemplateId = template.Id.ToString();
                    document.Metadata.TemplateVersion = template.TemplateVersion;
                }
                content = await _templates.RenderAsync(activeTemplate, document, ct);
            }
            else
            {
                // A format with no supporting renderer aborts the whole export with a user-facing
                // message; no partial result is returned.
                var renderer = _renderers.FirstOrDefault(r => r.SupportedFormats.Contains(format))
                    ?? throw new UserFacingException(CoreStrings.Format("Msg_NoRenderer", format));
                content = renderer.Render(document, format);
            }

            string fileName = FileNameBuilder.Build(profile, context, format, profile.IncludeVersionInFileName);
            produced.Add(new ExportFile(fileName, content, FileNameBuilder.MimeType(format)));
            manifestDocs.Add(new ExportManifestDocument(docType, FileNameBuilder.Extension(format), fileName, version));
        }

        // Ausgaben aus der Vorlage gehen nicht in das Protokoll des Stempels ein.
        if (ticket is not null)
        {
            var archived = new List<ActivityReportExportedFile>();
            // Index i addresses formats and produced together; this is valid because both lists
            // were filled in the same order by the loop above.
            for (int i = 0; i < produced.Count; i++)
            {
                if (profile.TemplateId.HasValue && templateFormat == formats[i]) continue;
                archived.Add(new ActivityReportExportedFile(formats[i], produced[i].FileName,
                    FileNameBuilder.MimeType(formats[i]), produced[i].Content));
            }
            await _stamping!.RecordAsync(ticket, archived, ct).ConfigureAwait(false);
        }

        // Either the request flag or the profile flag is enough to build the manifest; its
        // timestamp is UTC with invariant formatting.
        var manifest = request.IncludeManifest || profile.IncludeManifest
            ? ExportManifestBuilder.Build(_appInfo.VersionName, _clock.Now.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                request.CaseReference, manifestDocs)
            : null;

        // Encryption takes precedence over packaging: with a password, or a profile that demands
        // one, the result is a single encrypted file even if Package was not requested.
        if (profile.RequireEncryption || !string.IsNullOrEmpty(request.EncryptionPassword))
        {
            if (string.IsNullOrEmpty(request.EncryptionPassword))
                throw new UserFacingException(CoreStrings.Get("Msg_ProfileNeedsPassword"));
            var packaged = ToPackaged(produced, manifest);
            var encrypted = _encryption.EncryptToFile(packaged, request.EncryptionPassword!, request.CaseReference);
            return new ExportResult(new[] { encrypted }, manifest, fillRecord) { Identification = ticket?.Identification };
        }

        // With an empty format list nothing is zipped and an empty loose-file result is returned.
        if (request.Package && produced.Count > 0)
        {
            var packagedFiles = ToPackaged(produced, manifest);
            // The base name is case reference (or the localized fallback), document type and the
            // document date as yyyy-MM-dd, joined by underscores and then sanitized.
            var baseName = $"{request.CaseReference ?? CoreStrings.Get("Rep_Case")}_{docType}_{document.Date:yyyy-MM-dd}";
            var packageFile = BuildZipFile(FileNameBuilder.Sanitize(baseName) + ".zip", packagedFiles);
            return new ExportResult(new[] { packageFile }, manifest, fillRecord) { Identification = ticket?.Identification };
        }

        // Without encryption or packaging the manifest is returned only in the result object, not
        // as a file.
        return new ExportResult(produced, manifest, fillRecord) { Identification = ticket?.Identification };
    }

    /// <summary>
    /// Does all work synchronously and returns an already completed task.
    /// </summary>
    public Task<ExportFile> PackageAsync(IReadOnlyList<PackagedFile> files, string packageName,
        ExportManifest? manifest, string? encryptionPassword = null, CancellationToken ct = default)
    {
        var all = files.ToList();
        if (manifest is not null)
            all.Add(new PackagedFile("manifest.json", new ExportFile("manifest.json", SerializeManifest(manifest), "application/json")));

        if (!string.IsNullOrEmpty(encryptionPassword))
        {
            var encrypted = _encryption.EncryptToFile(all, encryptionPassword!, manifest?.CaseReference);
            return Task.FromResult(encrypted);
        }

        // "bericht" and "bericht.ZIP" both end up as a sanitized "bericht" plus a lowercase
        // ".zip".
        var zipName = packageName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? packageName : packageName + ".zip";
        return Task.FromResult(BuildZipFile(FileNameBuilder.Sanitize(Path.GetFileNameWithoutExtension(zipName)) + ".zip", all));
    }

    /// <summary>
    /// Entries are placed flat under their own file names, with manifest.json appended last when a
    /// manifest exists.
    /// </summary>
    private static List<PackagedFile> ToPackaged(IReadOnlyList<ExportFile> files, ExportManifest? manifest)
    {
        var packaged = files.Select(f => new PackagedFile(f.FileName, f)).ToList();
        if (manifest is not null)
            packaged.Add(new PackagedFile("manifest.json", new ExportFile("manifest.json", SerializeManifest(manifest), "application/json")));
        return packaged;
    }

    // Das Archiv entsteht im Arbeitsraum unter der Endung ".zip.tmp", wird erst nach dem Schreiben
    // unter ".zip" abgelegt und bleibt bei einem Fehler nicht übrig.
    private ExportFile BuildZipFile(string name, IReadOnlyList<PackagedFile> files)
    {
        string tempPath = _scratch.NewFilePath(".zip.tmp");
        try
        {
            // The inner using disposes the ZipArchive first, which writes the central directory;
            // only then is the file stream closed, and the move below needs a complete, closed
            // file.
            using (var zipStream = _scratch.CreateFile(tempPath))
            using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                foreach (var file in files)
                {
                    var entry = zip.CreateEntry(file.RelativePath, CompressionLevel.Optimal);
                    using var entryStream = entry.Open();
                    using var src = file.File.OpenRead();
                    src.CopyTo(entryStream);
                }
            }

            string finalPath = _scratch.NewFilePath(".zip");
            // The finished archive gets a fresh scratch path; the returned ExportFile points to
            // that path instead of holding the bytes in memory.
            File.Move(tempPath, finalPath, overwrite: true);
            return ExportFile.FromPath(name, finalPath, "application/zip");
        }
        catch
        {
            // Any failure while writing removes the partial temporary archive, and the bare throw
            // rethrows the original exception unchanged.
            ScratchSpace.TryDelete(tempPath);
            throw;
        }
    }

    /// <summary>
    /// Produces indented UTF-8 JSON bytes; both packaging paths use it for their manifest.json
    /// entry.
    /// </summary>
    private static byte[] SerializeManifest(ExportManifest manifest) =>
        JsonSerializer.SerializeToUtf8Bytes(manifest, new JsonSerializerOptions { WriteIndented = true });
}
