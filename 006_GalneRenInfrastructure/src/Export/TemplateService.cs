/*
 * Manages organisation templates, either Word files with {{…}} placeholders or fillable PDF forms.
 * Each template is a blob in the document store plus a DocumentTemplate record. Imports first
 * validate the bytes, then StoreAsync writes the blob before the record and removes the blob if
 * the record fails. RenderAsync reads both back, builds the value map from the document and fills
 * either the PDF form or the Word file through FillDocx. Validation and filling walk the same
 * paragraphs from TextParts, so both see placeholders in the body, headers and footers alike.
 */
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Export;
using GalneRen.Infrastructure.Export.Rendering;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Die Vorlagen der Organisation: Word-Vorlagen mit Platzhaltern (<c>{{Platzhalter}}</c>) und
/// ausfüllbare PDF-Formulare. Die Vorlagendatei liegt in der Dokumentablage, der Datensatz im
/// Speicher. Ausgefüllt wird mit den Werten aus <see cref="TemplatePlaceholders.BuildMap"/>.
/// </summary>
public sealed partial class TemplateService : ITemplateService
{
    /// <summary>
    /// Captures the inner text of a {{…}} token without its surrounding whitespace and without
    /// braces; "{{ Client.Name }}" yields "Client.Name".
    /// </summary>
    [GeneratedRegex(@"\{\{\s*([^{}]+?)\s*\}\}")]
    private static partial Regex Token();

    private readonly IDataStore _store;
    private readonly IDocumentBlobStore _blobs;

    public TemplateService(IDataStore store, IDocumentBlobStore blobs)
    {
        _store = store;
        _blobs = blobs;
    }

    /// <summary>
    /// A Word template is usable when it opens and carries no macros; the placeholders it uses
    /// are listed, known or not, so the import dialogue can point at unknown ones.
    /// </summary>
    public TemplateValidationResult Validate(byte[] docxBytes)
    {
        // Null or empty bytes count as unreadable without attempting to open them.
        if (docxBytes is null || docxBytes.Length == 0)
            return new(false, [], Failure: TemplateValidationFailure.Unreadable);
        // Bytes starting with this four-byte signature are reported as password protected before
        // any attempt to open them as Word.
        if (docxBytes.AsSpan().StartsWith(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }))
            return new(false, [], Failure: TemplateValidationFailure.PasswordProtected);
        try
        {
            // Opened read-only, because validation only inspects the file.
            using var word = WordprocessingDocument.Open(new MemoryStream(docxBytes), false);
            // A template counts as macro-bearing if it has a VBA project part or is typed as a
            // macro-enabled document or template.
            var macros = word.MainDocumentPart?.VbaProjectPart is not null
                         || word.DocumentType is WordprocessingDocumentType.MacroEnabledDocument or WordprocessingDocumentType.MacroEnabledTemplate;
            // Paragraph InnerText joins all runs, so a placeholder split across runs is still
            // found. Duplicates differing only in case keep their first spelling.
            var placeholders = TextParts(word)
                .SelectMany(p => Token().Matches(p.InnerText).Select(m => m.Groups[1].Value.Trim()))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            // A macro template is rejected, but its placeholders are still returned for the
            // dialogue.
            return macros
                ? new(false, placeholders, ContainsMacros: true, Failure: TemplateValidationFailure.Macros)
                : new(true, placeholders);
        }
        catch (Exception ex) when (ex is OpenXmlPackageException or InvalidDataException or IOException or System.Xml.XmlException)
        {
            // The parser's message becomes the error shown for an unreadable file.
            return new(false, [], ex.Message, Failure: TemplateValidationFailure.Unreadable);
        }
    }

    public async Task<DocumentTemplate> ImportAsync(byte[] docxBytes, string name, string documentTypeId, string organization,
        string templateVersion, CancellationToken ct = default)
    {
        // An import repeats validation on the bytes, whatever the dialogue checked earlier, and
        // stores the found placeholders as one comma-separated string.
        var validation = Validate(docxBytes);
        if (!validation.IsValid)
            throw new UserFacingException(validation.Error ?? CoreStrings.Get("Doc_NoWordBody"));
        var template = new DocumentTemplate
        {
            Name = name,
            DocumentTypeId = documentTypeId,
            Organization = organization,
            TemplateVersion = templateVersion,
            Kind = DocumentTemplateKind.Docx,
            Placeholders = string.Join(",", validation.Placeholders),
        };
        return await StoreAsync(template, docxBytes, "docx", ct).ConfigureAwait(false);
    }

    public Task<IReadOnlyList<DocumentTemplate>> GetAllAsync(CancellationToken ct = default) => _store.GetDocxTemplatesAsync(ct);

    public async Task<DocumentTemplate?> GetAsync(Guid templateId, CancellationToken ct = default)
        => await _store.DocxTemplates.GetAsync(templateId, ct).ConfigureAwait(false);

    /// <summary>
    /// Returns null when the record is missing or the blob read fails with an IOException; other
    /// failures propagate.
    /// </summary>
    public async Task<byte[]?> ReadContentAsync(Guid templateId, CancellationToken ct = default)
    {
        if (await GetAsync(templateId, ct).ConfigureAwait(false) is not { } template) return null;
        try
        {
            return await _blobs.ReadAsync(template.StoredFileName, ct).ConfigureAwait(false);
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// Only the record is written; the stored template file stays as it is.
    /// </summary>
    public Task UpdateAsync(DocumentTemplate template, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(template);
        return _store.DocxTemplates.UpsertAsync(template, ct);
    }

    /// <summary>
    /// Fills the template with the document's values: a Word template by replacing its
    /// placeholders, a PDF form through its field mapping (signatures drawn where mapped).
    /// </summary>
    public async Task<byte[]> RenderAsync(Guid templateId, DocumentModel document, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(document);
        var template = await GetAsync(templateId, ct).ConfigureAwait(false)
            ?? throw new KeyNotFoundException($"Template {templateId} does not exist.");
        // Unlike ReadContentAsync, a missing file here propagates as an exception instead of
        // returning null.
        var content = await _blobs.ReadAsync(template.StoredFileName, ct).ConfigureAwait(false);
        var values = TemplatePlaceholders.BuildMap(document, template.TemplateVersion);
        return template.IsPdfForm
            ? PdfFormFiller.Fill(content, values, template.FormMapping, signatures: document.Signatures, fieldValues: document.FormFieldValues)
            : FillDocx(content, values);
    }

    /// <summary>
    /// Checks run in a fixed order: not a PDF, password, other inspection error, active content,
    /// then missing fields. Only a form passing all five is valid, and its field names become the
    /// placeholder list.
    /// </summary>
    public TemplateValidationResult ValidatePdfForm(byte[] pdfBytes)
    {
        var inspection = PdfFormFiller.Inspect(pdfBytes);
        if (!inspection.IsPdf)
            return new(false, [], inspection.Error, Failure: TemplateValidationFailure.Unreadable);
        if (inspection.Error == PdfFormInspection.PasswordProtectedError)
            return new(false, [], inspection.Error, Failure: TemplateValidationFailure.PasswordProtected);
        if (inspection.Error is not null)
            return new(false, [], inspection.Error, Failure: TemplateValidationFailure.Unreadable);
        // Field details are returned alongside the active-content failure, and the active items
        // are joined into the error text.
        if (inspection.HasActiveContent)
            return new(false, [], string.Join(", ", inspection.ActiveContent), FormFields: inspection.Fields,
                Failure: TemplateValidationFailure.ActiveContent);
        if (!inspection.HasFields)
            return new(false, [], CoreStrings.Get("Doc_NoFormFields"), Failure: TemplateValidationFailure.NoFormFields);
        return new(true, inspection.Fields.Select(f => f.Name).ToList(), FormFields: inspection.Fields);
    }

    /// <summary>
    /// Only mapped fields contribute placeholders, each normalized. The complete mapping is stored
    /// as JSON on the record.
    /// </summary>
    public async Task<DocumentTemplate> ImportPdfFormAsync(byte[] pdfBytes, string name, string documentTypeId, string organization,
        string templateVersion, PdfFormMapping mapping, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(mapping);
        var validation = ValidatePdfForm(pdfBytes);
        if (!validation.IsValid)
            throw new UserFacingException(validation.Error ?? CoreStrings.Get("Msg_PdfFormsUnsupported"));
        var template = new DocumentTemplate
        {
            Name = name,
            DocumentTypeId = documentTypeId,
            Organization = organization,
            TemplateVersion = templateVersion,
            Kind = DocumentTemplateKind.PdfForm,
            Placeholders = string.Join(",", mapping.Fields.Where(f => f.IsMapped).Select(f => PdfFormMapping.NormalizePlaceholder(f.Placeholder))),
            FormMappingJson = mapping.ToJson(),
        };
        return await StoreAsync(template, pdfBytes, "pdf", ct).ConfigureAwait(false);
    }

    /// <summary>Removes the record and its file; documents filled from it keep their own copies.</summary>
    public async Task DeleteAsync(Guid templateId, CancellationToken ct = default)
    {
        var template = await GetAsync(templateId, ct).ConfigureAwait(false);
        // Deleting an unknown id does nothing.
        if (template is null) return;
        // The record goes first, so a failed file delete can only leave an unreferenced file,
        // never a record without its file.
        await _store.DocxTemplates.DeleteAsync(templateId, ct).ConfigureAwait(false);
        try
        {
            await _blobs.DeleteAsync(template.StoredFileName, ct).ConfigureAwait(false);
        }
        catch (IOException)
        {
            // An orphaned template file is harmless.
        }
    }

    private async Task<DocumentTemplate> StoreAsync(DocumentTemplate template, byte[] content, string extension, CancellationToken ct)
    {
        // The blob is written before the record so the record always names an existing file.
        template.StoredFileName = await _blobs.WriteAsync(content, extension, ct).ConfigureAwait(false);
        try
        {
            await _store.DocxTemplates.UpsertAsync(template, ct).ConfigureAwait(false);
        }
        catch
        {
            // CancellationToken.None lets the cleanup run even when the caller's token caused the
            // failure.
            await _blobs.DeleteAsync(template.StoredFileName, CancellationToken.None).ConfigureAwait(false);
            throw;
        }
        return template;
    }

    /// <summary>
    /// Replaces every placeholder in body, headers and footers. A placeholder split over several
    /// runs is joined into the paragraph's first run, which keeps that run's formatting; line breaks
    /// in a value become Word line breaks.
    /// </summary>
    private static byte[] FillDocx(byte[] template, IReadOnlyDictionary<string, string> values)
    {
        // The template is copied into an expandable MemoryStream because editing can grow the
        // package, and a MemoryStream built directly over a byte array cannot grow.
        using var buffer = new MemoryStream();
        buffer.Write(template);
        using (var word = WordprocessingDocument.Open(buffer, true))
        {
            foreach (var paragraph in TextParts(word))
            {
                var text = paragraph.InnerText;
                // Paragraphs without a token are left untouched, keeping their run formatting.
                if (!Token().IsMatch(text)) continue;
                // Each token is resolved through TemplatePlaceholders.Resolve with its inner name,
                // and the result replaces the whole token text.
                var filled = Token().Replace(text, m => TemplatePlaceholders.Resolve(values, m.Groups[1].Value));
                // Only runs that are direct children of the paragraph are rewritten.
                var runs = paragraph.Elements<W.Run>().ToList();
                if (runs.Count == 0) continue;
                var first = runs[0];
                // Text-bearing children of the first run are cleared while its run properties
                // stay, so the filled text keeps the first run's formatting.
                foreach (var run in runs.Skip(1)) run.Remove();
                foreach (var child in first.ChildElements.Where(c => c is W.Text or W.Break or W.TabChar).ToList()) child.Remove();
                // CRLF is normalised first so both line-ending styles split the same way: "A\r\nB"
                // becomes text "A", a break, then text "B".
                var lines = filled.Replace("\r\n", "\n").Split('\n');
                for (var i = 0; i < lines.Length; i++)
                {
                    if (i > 0) first.AppendChild(new W.Break());
                    // Preserve keeps leading and trailing spaces that Word would otherwise drop.
                    first.AppendChild(new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
                }
            }
            // Save writes the edited parts back into the buffer before ToArray reads it.
            word.Save();
        }
        return buffer.ToArray();
    }

    /// <summary>Every paragraph of the main body, the headers and the footers.</summary>
    private static IEnumerable<W.Paragraph> TextParts(WordprocessingDocument word)
    {
        // A package with no main part yields no paragraphs.
        var main = word.MainDocumentPart;
        if (main is null) yield break;
        // The body can be null, so the roots are nullable and filtered below.
        var roots = new List<OpenXmlElement?> { main.Document?.Body };
        roots.AddRange(main.HeaderParts.Select(h => (OpenXmlElement?)h.Header));
        roots.AddRange(main.FooterParts.Select(f => (OpenXmlElement?)f.Footer));
        foreach (var root in roots.OfType<OpenXmlElement>())
            foreach (var paragraph in root.Descendants<W.Paragraph>().ToList())
                yield return paragraph;
    }
}
