/*
 * Fills PDF forms and Word templates from case data and user entries, previews them, and files
 * them in the document library with a fill record. RenderAsync is the shared path: it reads the
 * template bytes and builds a case model carrying the given signatures. It overlays the user's
 * field values, then either fills the PDF form or lets the template service render the model.
 * Beside the file it computes a fingerprint over the template id, version and content hash and the
 * signature-free field values from ValuesAsync. FillAsync and ReviseAsync render and compare
 * against an optional expected fingerprint before FileAsync saves. A revision carries over the old
 * signatures only while its rebuilt fingerprint equals the stored one.
 */
using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Export;
using GalneRen.Infrastructure.Export.Rendering;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Füllt Vorlagen (PDF-Formulare und Word-Vorlagen) aus den Falldaten und den Eingaben des
/// Nutzers und legt das Ergebnis als nächste Fassung in der Akte ab. Eine abgelegte Fassung trägt
/// ihren Füllnachweis (<see cref="TemplateFillRecord"/>): Vorlage, Werte und einen Fingerabdruck
/// des Inhalts, an den die Unterschriften gebunden sind. Ändert eine Überarbeitung den Inhalt,
/// entfallen die bisherigen Unterschriften; sonst bleiben sie.
/// </summary>
public sealed class CaseFileFormFiller : ICaseFileFormFiller
{
    private readonly IDataStore _store;
    private readonly ITemplateService _templates;
    private readonly IDocumentLibrary _library;
    private readonly IClock _clock;

    public CaseFileFormFiller(IDataStore store, ITemplateService templates, IDocumentLibrary library, IClock clock)
    {
        _store = store;
        _templates = templates;
        _library = library;
        _clock = clock;
    }

    /// <summary>
    /// Renders with the request's own signatures. Nothing is saved and no expected fingerprint is
    /// checked.
    /// </summary>
    public async Task<ExportFile> PreviewAsync(CaseFileFillRequest request, CancellationToken ct = default)
        => (await RenderAsync(request, request.Signatures, ct).ConfigureAwait(false)).File;

    public async Task<StoredDocument> FillAsync(CaseFileFillRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var rendered = await RenderAsync(request, request.Signatures, ct).ConfigureAwait(false);
        // A caller can pass the fingerprint it got earlier (for example from
        // GetContentFingerprintAsync). If the case data or template changed since then, the
        // mismatch throws before anything is saved.
        if (request.ExpectedFingerprint is { } expected && !string.Equals(expected, rendered.Fingerprint, StringComparison.Ordinal))
            throw new CaseFileContentChangedException();
        // No previous document, so FileAsync asks the library for the next version number.
        return await FileAsync(request, rendered, previous: null, ct).ConfigureAwait(false);
    }

    public Task<IReadOnlyList<DocumentTemplate>> GetTemplatesAsync(CancellationToken ct = default) => _templates.GetAllAsync(ct);

    /// <summary>
    /// The fields of a PDF form with the values the case gives them; signature fields and fields
    /// fed by a signature are read-only. A Word template has no interactive fields.
    /// </summary>
    public async Task<CaseFileFormSchema> GetFormAsync(Guid caseId, DocumentTemplate template, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(template);
        // A Word template returns the empty schema without its content being read.
        if (!template.IsPdfForm) return CaseFileFormSchema.Empty;
        var content = await _templates.ReadContentAsync(template.Id, ct).ConfigureAwait(false)
            ?? throw Failure(CaseFileErrorCodes.TemplateMissing);
        // PDF fields are looked up by exact name. ToDictionary throws if the PDF reports the same
        // field name twice.
        var inspected = PdfFormFiller.Inspect(content).Fields.ToDictionary(f => f.Name, StringComparer.Ordinal);
        // The case values are resolved from a model without signatures.
        var values = TemplatePlaceholders.BuildMap(await CaseModelAsync(caseId, template, [], ct).ConfigureAwait(false), template.TemplateVersion);
        var mapping = template.FormMapping;
        var fields = mapping.Fields.Select(f =>
        {
            // A mapped field missing from the PDF leaves field null. It then takes its kind from
            // the mapping, gets no options and is treated as single-line.
            inspected.TryGetValue(f.FieldName, out var field);
            var placeholder = PdfFormMapping.NormalizePlaceholder(f.Placeholder) ?? string.Empty;
            // Placeholders are matched case-insensitively, so "signature.name" also marks the
            // field as signature-bound.
            var signatureBound = f.DrawsSignature || placeholder.StartsWith("Signature.", StringComparison.OrdinalIgnoreCase);
            // Unmapped fields show an empty value rather than a case value.
            return new CaseFileFormFieldInfo(f.FieldName, field?.Kind ?? f.Kind, field?.Options ?? [], placeholder,
                f.IsMapped ? TemplatePlaceholders.Resolve(values, placeholder) : string.Empty, signatureBound, field?.Multiline ?? false);
        }).ToList();
        return new CaseFileFormSchema(fields, mapping.HasSignatureFields);
    }

    /// <summary>
    /// Computes the same fingerprint RenderAsync would, without rendering a file.
    /// </summary>
    public async Task<string> GetContentFingerprintAsync(CaseFileFillRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var content = await TemplateContentAsync(request.Template, ct).ConfigureAwait(false);
        var values = await ValuesAsync(request, ct).ConfigureAwait(false);
        return Fingerprint(request.Template, content, values);
    }

    public async Task<CaseFileRevisionDraft> GetRevisionAsync(StoredDocument existing, CancellationToken ct = default)
    {
        // Throws NotRevisable when the document has no fill record. The template is reloaded by
        // the id stored in that record.
        var (fill, template) = await RevisableAsync(existing, ct).ConfigureAwait(false);
        var values = fill.FieldValueMap();
        // The stored values go in as user entries with no signatures. A document without a case id
        // uses Guid.Empty, and CaseModelAsync tolerates a missing case by leaving reference and
        // alias null.
        var request = new CaseFileFillRequest(existing.CaseId ?? Guid.Empty, template, existing.EffectiveName, [], values);
        var content = await TemplateContentAsync(template, ct).ConfigureAwait(false);
        // DataChanged compares the stored fingerprint with one rebuilt from the current template
        // content and the stored values. TemplateChanged compares only the content hashes.
        var current = Fingerprint(template, content, await ValuesAsync(request, ct).ConfigureAwait(false));
        return new CaseFileRevisionDraft(existing, template, existing.EffectiveName, values, existing.Signatures,
            fill.DataFingerprint ?? string.Empty, current,
            TemplateChanged: !string.Equals(fill.TemplateContentSha256, Sha256(content), StringComparison.Ordinal),
            DataChanged: !string.Equals(fill.DataFingerprint, current, StringComparison.Ordinal));
    }

    public async Task<CaseFileRevisionCheck> CheckRevisionAsync(StoredDocument existing, CaseFileFillRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var (fill, template) = await RevisableAsync(existing, ct).ConfigureAwait(false);
        var content = await TemplateContentAsync(template, ct).ConfigureAwait(false);
        // The content hashed is that of the template named in the fill record, while the id and
        // version come from the request's template.
        var fingerprint = Fingerprint(request.Template, content, await ValuesAsync(request, ct).ConfigureAwait(false));
        return new CaseFileRevisionCheck(fingerprint,
            DataChanged: !string.Equals(fill.DataFingerprint, fingerprint, StringComparison.Ordinal),
            TemplateChanged: !string.Equals(fill.TemplateContentSha256, Sha256(content), StringComparison.Ordinal),
            existing.Signatures.Count, request.Signatures.Count);
    }

    /// <summary>
    /// Renders the revision with the carried-over and new signatures, without saving.
    /// </summary>
    public async Task<ExportFile> PreviewRevisionAsync(StoredDocument existing, CaseFileFillRequest request, CancellationToken ct = default)
        => (await RenderAsync(request, await RevisionSignaturesAsync(existing, request, ct).ConfigureAwait(false), ct).ConfigureAwait(false)).File;

    /// <summary>
    /// Files the corrected content as the next version of <paramref name="existing"/>, which it
    /// supersedes; the old signatures come along only when the content is unchanged.
    /// </summary>
    public async Task<StoredDocument> ReviseAsync(StoredDocument existing, CaseFileFillRequest request, CancellationToken ct = default)
    {
        // The signature list is settled first so the rendered file and the filed version show the
        // same signatures.
        var signatures = await RevisionSignaturesAsync(existing, request, ct).ConfigureAwait(false);
        var rendered = await RenderAsync(request, signatures, ct).ConfigureAwait(false);
        if (request.ExpectedFingerprint is { } expected && !string.Equals(expected, rendered.Fingerprint, StringComparison.Ordinal))
            throw new CaseFileContentChangedException();
        // The request is rebuilt with the combined list, so the library saves the old and the new
        // signatures with the new version.
        return await FileAsync(request with { Signatures = signatures }, rendered, existing, ct).ConfigureAwait(false);
    }

    // ------------------------------------------------------------------

    private sealed record Rendered(ExportFile File, string Fingerprint, string TemplateSha256, IReadOnlyDictionary<string, string> Values);

    private async Task<Rendered> RenderAsync(CaseFileFillRequest request, IReadOnlyList<CapturedSignature> signatures, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(request);
        var template = request.Template;
        var content = await TemplateContentAsync(template, ct).ConfigureAwait(false);
        var model = await CaseModelAsync(request.CaseId, template, signatures, ct).ConfigureAwait(false);
        // The display name becomes the title. User entries then override same-named form values
        // already in the model.
        model.Title = request.DisplayName;
        foreach (var (name, value) in request.FieldValues ?? new Dictionary<string, string>())
            model.FormFieldValues[name] = value;
        // A PDF form is filled from the placeholder map, the mapping and the signatures. Any other
        // template is rendered by the template service from the model.
        byte[] bytes = template.IsPdfForm
            ? PdfFormFiller.Fill(content, TemplatePlaceholders.BuildMap(model, template.TemplateVersion), template.FormMapping,
                signatures: model.Signatures, fieldValues: request.FieldValues)
            : await _templates.RenderAsync(template.Id, model, ct).ConfigureAwait(false);
        var format = template.OutputFormat;
        // The values come from ValuesAsync, which builds its own model without signatures. Adding
        // signatures therefore never changes the fingerprint.
        var values = await ValuesAsync(request, ct).ConfigureAwait(false);
        return new Rendered(
            new ExportFile(FileNameBuilder.Sanitize(request.DisplayName) + "." + FileNameBuilder.Extension(format), bytes, FileNameBuilder.MimeType(format)),
            Fingerprint(template, content, values), Sha256(content), values);
    }

    private async Task<StoredDocument> FileAsync(CaseFileFillRequest request, Rendered rendered, StoredDocument? previous, CancellationToken ct)
    {
        var template = request.Template;
        // The fill record keeps the values, fingerprint and template hash that a later revision
        // compares against. PreviousDocumentId links a revision to the version it supersedes.
        var fill = TemplateFillRecord.From(template, _clock.Now) with
        {
            FieldValues = rendered.Values.Select(v => new TemplateFillFieldValue(v.Key, v.Value)).ToList(),
            DataFingerprint = rendered.Fingerprint,
            TemplateContentSha256 = rendered.TemplateSha256,
            DocumentDate = _clock.Today,
            PreviousDocumentId = previous?.Id,
        };
        // A first filing takes the library's next version for the case and document type, while a
        // revision takes the previous version plus one (version 3 becomes 4).
        var document = new StoredDocument
        {
            CaseId = request.CaseId,
            DocumentTypeId = template.DocumentTypeId,
            Title = request.DisplayName,
            ProfileId = "case-file",
            GeneratedAt = _clock.Now,
            Status = DocumentStatusLevel.Final,
            ReferenceDate = _clock.Today,
            TemplateFill = fill,
            Version = previous is null
                ? await _library.GetNextVersionAsync(request.CaseId, template.DocumentTypeId, ct).ConfigureAwait(false)
                : previous.Version + 1,
        };
        // The single rendered file and the request's signatures are saved together with the
        // document.
        return await _library.SaveAsync(document, [rendered.File], request.Signatures, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The form's values as the filled document shows them: every mapped field from the case, then
    /// the user's entries on top. Signature images do not enter; they certify these values.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, string>> ValuesAsync(CaseFileFillRequest request, CancellationToken ct)
    {
        var template = request.Template;
        // A sorted, ordinal dictionary gives the stored values a stable order.
        var values = new SortedDictionary<string, string>(StringComparer.Ordinal);
        if (template.IsPdfForm)
        {
            var map = TemplatePlaceholders.BuildMap(await CaseModelAsync(request.CaseId, template, [], ct).ConfigureAwait(false), template.TemplateVersion);
            // Only mapped fields that do not draw a signature contribute case values. A Word
            // template contributes none here.
            foreach (var field in template.FormMapping.Fields.Where(f => f.IsMapped && !f.DrawsSignature))
                values[field.FieldName] = TemplatePlaceholders.Resolve(map, field.Placeholder!);
        }
        // User entries win: if the case gives "Name" one value and the user another, the user's
        // value is kept.
        foreach (var (name, value) in request.FieldValues ?? new Dictionary<string, string>())
            values[name] = value;
        return values;
    }

    private static string Fingerprint(DocumentTemplate template, byte[] content, IReadOnlyDictionary<string, string> values)
    {
        var text = new StringBuilder()
            .Append(template.Id.ToString("N")).Append('\u001f').Append(template.TemplateVersion)
            .Append('\u001f').Append(Sha256(content));
        foreach (var (name, value) in values.OrderBy(v => v.Key, StringComparer.Ordinal))
            text.Append('\u001e').Append(name).Append('\u001f').Append(value);
        return Sha256(Encoding.UTF8.GetBytes(text.ToString()));
    }

    /// <summary>
    /// Lowercase hexadecimal SHA-256, always 64 characters, so ordinal comparisons of stored and
    /// fresh hashes match.
    /// </summary>
    private static string Sha256(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    /// <summary>The case as a document: its names and reference, the provider's letterhead and the signatures.</summary>
    private async Task<DocumentModel> CaseModelAsync(Guid caseId, DocumentTemplate template, IReadOnlyList<CapturedSignature> signatures, CancellationToken ct)
    {
        // The case may be absent. Its file number and alias then stay null in the metadata.
        var @case = await _store.Cases.GetAsync(caseId, ct).ConfigureAwait(false);
        var settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
        var model = new DocumentModel
        {
            DocumentTypeId = template.DocumentTypeId,
            Title = template.Name,
            Date = _clock.Today,
            Branding = string.IsNullOrWhiteSpace(settings.ProviderName) && string.IsNullOrWhiteSpace(settings.ProviderAddress)
                ? null
                : new DocumentBranding { OrganizationName = settings.ProviderName, Address = settings.ProviderAddress, Contact = settings.ProviderContact },
        };
        model.Metadata.CaseReference = @case?.FileNumber;
        model.Metadata.CaseAlias = @case?.Alias;
        model.Metadata.Author = settings.ProfessionalName;
        foreach (var signature in signatures) model.Signatures.Add(DocumentSignatureBlock.ToField(signature));
        return model;
    }

    /// <summary>
    /// Throws TemplateMissing when the template service returns no content.
    /// </summary>
    private async Task<byte[]> TemplateContentAsync(DocumentTemplate template, CancellationToken ct)
        => await _templates.ReadContentAsync(template.Id, ct).ConfigureAwait(false) ?? throw Failure(CaseFileErrorCodes.TemplateMissing);

    private async Task<(TemplateFillRecord Fill, DocumentTemplate Template)> RevisableAsync(StoredDocument existing, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(existing);
        var fill = existing.TemplateFill ?? throw Failure(CaseFileErrorCodes.NotRevisable);
        var template = await _templates.GetAsync(fill.TemplateId, ct).ConfigureAwait(false) ?? throw Failure(CaseFileErrorCodes.TemplateMissing);
        return (fill, template);
    }

    /// <summary>The old signatures (while the content stays as signed) and the new ones.</summary>
    private async Task<IReadOnlyList<CapturedSignature>> RevisionSignaturesAsync(StoredDocument existing, CaseFileFillRequest request, CancellationToken ct)
    {
        // The check runs with the new signatures stripped, since only its DataChanged flag is used
        // here.
        var check = await CheckRevisionAsync(existing, request with { Signatures = [] }, ct).ConfigureAwait(false);
        var signatures = new List<CapturedSignature>();
        // Old signatures survive only while the rebuilt fingerprint equals the stored one. Their
        // images are read back from the library, and a read failure surfaces as
        // SignaturesUnavailable with the IOException inside.
        if (!check.DataChanged)
        {
            foreach (var signature in existing.Signatures)
            {
                byte[] png;
                try
                {
                    png = await _library.ReadSignatureAsync(signature, ct).ConfigureAwait(false);
                }
                catch (IOException ex)
                {
                    throw Failure(CaseFileErrorCodes.SignaturesUnavailable, ex);
                }
                signatures.Add(new CapturedSignature(signature.SignerName, signature.Role, signature.SignedAt, png,
                    signature.ConsentText, signature.SignerUserId, signature.DeviceId));
            }
        }
        // New signatures follow the carried-over ones.
        signatures.AddRange(request.Signatures);
        return signatures;
    }

    /// <summary>
    /// The message is the localized text for the error code.
    /// </summary>
    private static CaseFileOperationException Failure(string code, Exception? inner = null) => new(code, CoreStrings.Get(code), inner);
}
