using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// One label + value pair of a document's evidence record: the flat unit the text, JSON and document
/// views all render from, so they can never disagree about what a record contains.
/// </summary>
public sealed record CaseFileEvidenceLine(string Group, string Label, string Value);

/// <summary>
/// Renders a case-file entry's evidence record in three representations. The document view consumes
/// Lines so the document and the table never disagree.
/// </summary>
public static class CaseFileEvidence
{
    /// <summary>
    /// Shared by ToJson's serialization and its final ToJsonString, so both write enums as names,
    /// skip null properties and indent the same way.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    // JSON property names of internal blob references that never leave the encrypted archive.
    private static readonly string[] InternalJsonKeys = { "BlobName", "blobName" };

    /// <summary>
    /// Builds the ordered evidence lines that Text and BuildDocument both consume. Groups appear in
    /// a fixed order (document, template, files, signatures, flags), and a line is never dropped
    /// for a blank value.
    /// </summary>
    public static IReadOnlyList<CaseFileEvidenceLine> Lines(CaseFileEntry entry, CaseFileEvidenceLabels labels, CultureInfo? culture = null)
    {
        var c = culture ?? CultureInfo.CurrentCulture;
        var lines = new List<CaseFileEvidenceLine>();
        var d = labels.DocumentSection;

        // Null, empty or whitespace-only values become labels.None, so every label this helper
        // adds always yields a line and a missing value reads as "none" rather than as an empty
        // cell.
        void add(string group, string label, string? value)
        {
            lines.Add(new CaseFileEvidenceLine(group, label, string.IsNullOrWhiteSpace(value) ? labels.None : value!));
        }

        add(d, labels.DisplayName, entry.DisplayName);
        // The original title is shown only when the display name has been customised; otherwise it
        // would repeat DisplayName.
        if (entry.HasCustomName)
        {
            add(d, labels.OriginalTitle, entry.Title);
        }
        add(d, labels.Section, labels.SectionName(entry.Section));
        add(d, labels.DocumentType, labels.DocumentTypeName(entry.DocumentTypeId));
        add(d, labels.Status, labels.StatusName(entry.Status));
        add(d, labels.Version, entry.Version.ToString(c));
        add(d, labels.GeneratedAt, Stamp(entry.GeneratedAt, c));
        add(d, labels.CreatedAt, Stamp(entry.CreatedAt, c));
        add(d, labels.UpdatedAt, Stamp(entry.UpdatedAt, c));
        add(d, labels.Author, entry.AuthorName);
        // Optional identifiers get no line at all when unset, unlike the other document fields,
        // which show labels.None.
        if (entry.AuthorUserId is { } author)
        {
            add(d, labels.AuthorUserId, author.ToString());
        }

        add(d, labels.DocumentId, entry.DocumentId.ToString());
        if (entry.CaseId is { } caseId)
        {
            add(d, labels.CaseId, caseId.ToString());
        }

        if (entry.Template is { } tpl)
        {
            var t = labels.TemplateSection;
            add(t, labels.TemplateName, tpl.TemplateName);
            add(t, labels.TemplateVersion, tpl.TemplateVersion);
            add(t, labels.TemplateKind, labels.KindName(tpl.Kind));
            add(t, labels.TemplateCategory, tpl.Category);
            add(t, labels.DocumentType, labels.DocumentTypeName(tpl.DocumentTypeId));
            add(t, labels.FilledAt, Stamp(tpl.FilledAt, c));
            add(t, labels.TemplateId, tpl.TemplateId.ToString());
        }

        var f = labels.FilesSection;
        // An empty file list still produces one FileName line reading labels.None, so the files
        // group never vanishes from the text or the document.
        if (entry.Files.Count == 0)
        {
            add(f, labels.FileName, null);
        }
        for (var i = 0; i < entry.Files.Count; i++)
        {
            var file = entry.Files[i];
            // Numbering starts only with two or more files; a single file keeps plain labels. With
            // three files, for example, the labels read "1. ", "2. ", "3. " plus the label.
            var prefix = entry.Files.Count > 1 ? $"{i + 1}. " : string.Empty;
            add(f, prefix + labels.FileName, file.FileName);
            // The format is upper-cased and followed by the MIME type in parentheses when one is
            // present, e.g. "PDF (application/pdf)".
            add(f, prefix + labels.FileFormat, file.Format.ToString().ToUpperInvariant() + (string.IsNullOrEmpty(file.MimeType) ? string.Empty : " (" + file.MimeType + ")"));
            add(f, prefix + labels.FileSize, Size(file.SizeBytes, c));
            // The content hash is preferred; the blob hash is used only when the content hash is
            // null.
            add(f, prefix + labels.FileSha256, file.ContentSha256 ?? file.BlobSha256);
        }

        var s = labels.SignaturesSection;
        // With no signatures, the signer-name line carries labels.NoSignatures instead of
        // labels.None.
        if (entry.Signatures.Count == 0)
        {
            add(s, labels.SignerName, labels.NoSignatures);
        }
        for (var i = 0; i < entry.Signatures.Count; i++)
        {
            var sig = entry.Signatures[i];
            var prefix = entry.Signatures.Count > 1 ? $"{i + 1}. " : string.Empty;
            add(s, prefix + labels.SignerName, sig.SignerName);
            add(s, prefix + labels.SignerRole, labels.RoleName(sig.Role));
            add(s, prefix + labels.SignedAt, Stamp(sig.SignedAt, c));
            add(s, prefix + labels.SignatureSha256, sig.ImageSha256);
            if (sig.SignerUserId is { } signerUser)
            {
                add(s, prefix + labels.SignerUserId, signerUser.ToString());
            }
            if (sig.DeviceId is { } device)
            {
                add(s, prefix + labels.SignerDevice, device.ToString());
            }
            if (!string.IsNullOrWhiteSpace(sig.ConsentText))
            {
                add(s, prefix + labels.Consent, sig.ConsentText);
            }
        }

        var fl = labels.FlagsSection;
        add(fl, labels.Pseudonymized, entry.Pseudonymized ? labels.Yes : labels.No);
        add(fl, labels.Encrypted, entry.Encrypted ? labels.Yes : labels.No);
        add(fl, labels.Locked, entry.IsLocked ? labels.Yes : labels.No);

        return lines;
    }

    /// <summary>The same content as plain text — the report body and the pseudonymized export variant.</summary>
    /// <remarks>
    /// Title, group names, labels and values are all blocker-masked before they are written, as in ToJson.
    /// </remarks>
    public static string Text(CaseFileEntry entry, CaseFileEvidenceLabels labels, CultureInfo? culture = null)
    {
        var b = new StringBuilder();
        // The title line is masked as well, since DisplayName may contain blocked text.
        b.Append(TextBlockerRedaction.Mask(labels.Title + ": " + entry.DisplayName)).Append('\n');
        string? group = null;
        foreach (var line in Lines(entry, labels, culture))
        {
            // Lines arrives grouped in sequence, so a new heading is written only when the group
            // changes, and each group appears once.
            if (!string.Equals(group, line.Group, System.StringComparison.Ordinal))
            {
                group = line.Group;
                b.Append('\n').Append(TextBlockerRedaction.Mask(group)).Append('\n');
            }
            b.Append(TextBlockerRedaction.Mask(line.Label)).Append(": ").Append(TextBlockerRedaction.Mask(line.Value)).Append('\n');
        }
        // TrimEnd removes the trailing newline left after the last line.
        return b.ToString().TrimEnd();
    }

    /// <summary>
    /// The stored JSON record, with the internal blob references removed and every string value blocker-masked.
    /// </summary>
    public static string ToJson(CaseFileEntry entry)
    {
        // Serializing to a node rather than a string lets keys be removed and values rewritten
        // before output. A null node gives "{}".
        var node = JsonSerializer.SerializeToNode(entry, Json);
        Redact(node);
        return node?.ToJsonString(Json) ?? "{}";
    }

    private static void Redact(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                // Both casings of the blob key are removed at every object depth, because Redact
                // recurses into nested objects and arrays.
                foreach (var key in InternalJsonKeys)
                {
                    obj.Remove(key);
                }
                // ToList, not an enumerator: the loop writes back into the same object it is walking.
                foreach (var key in obj.Select(p => p.Key).ToList())
                {
                    // Only string JSON values are masked; numbers, booleans and nulls are left as
                    // they are, and containers are recursed into.
                    if (obj[key] is JsonValue v && v.TryGetValue<string>(out var s))
                    {
                        obj[key] = JsonValue.Create(TextBlockerRedaction.Mask(s));
                    }
                    else
                    {
                        Redact(obj[key]);
                    }
                }
                break;
            case JsonArray arr:
                for (var i = 0; i < arr.Count; i++)
                {
                    // Array string items are masked too, not only nested objects.
                    if (arr[i] is JsonValue v && v.TryGetValue<string>(out var s))
                    {
                        arr[i] = JsonValue.Create(TextBlockerRedaction.Mask(s));
                    }
                    else
                    {
                        Redact(arr[i]);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// A DocumentModel for the document exporter — one labelled section per group, plus one signature field
    /// per signer with its image where available.
    /// </summary>
    /// <param name="date">The document date.</param>
    /// <param name="signatureImages">Blob name → PNG for the derived signature images; absent images draw the name only.</param>
    /// <param name="caseReference">The export case's reference number, for the page footers (empty for case-free documents).</param>
    public static GalneRen.Core.Domain.Export.DocumentModel BuildDocument(
        CaseFileEntry entry,
        CaseFileEvidenceLabels labels,
        System.DateOnly date,
        CultureInfo? culture = null,
        IReadOnlyDictionary<string, byte[]>? signatureImages = null,
        GalneRen.Core.Domain.Export.DocumentBranding? branding = null,
        string? caseReference = null)
    {
        var document = new GalneRen.Core.Domain.Export.DocumentModel
        {
            DocumentTypeId = "case-file-evidence",
            Title = labels.Title + ": " + entry.DisplayName,
            Date = date,
            Status = GalneRen.Core.Domain.Export.DocumentStatusLevel.Final,
            Branding = branding,
        };
        // Set both on the model itself and in its Metadata.
        document.Metadata.DocumentTypeId = "case-file-evidence";
        document.Metadata.DocumentDate = date;
        document.Metadata.CaseReference = caseReference;
        document.Metadata.TechnicalDocumentId = entry.DocumentId.ToString();
        document.Metadata.DocumentVersion = entry.Version;
        document.Metadata.Author = entry.AuthorName;
        // GroupBy keeps the order in which each group first appears, so sections follow the same
        // sequence as the Lines output.
        foreach (var group in Lines(entry, labels, culture).GroupBy(l => l.Group))
        {
            var section = new GalneRen.Core.Domain.Export.DocumentSection(group.Key);
            section.Blocks.Add(new GalneRen.Core.Domain.Export.KeyValueBlock(group.Select(l => new System.Collections.Generic.KeyValuePair<string, string>(l.Label, l.Value)).ToList()));
            document.Sections.Add(section);
        }

        foreach (var signature in entry.Signatures)
        {
            byte[]? image = null;
            // A signature without a blob name, or with no matching image, gets a null image, and
            // the field then draws the name only.
            if (signatureImages is not null && !string.IsNullOrEmpty(signature.BlobName))
            {
                signatureImages.TryGetValue(signature.BlobName, out image);
            }
            document.Signatures.Add(new GalneRen.Core.Domain.Export.SignatureField(
                labels.RoleName(signature.Role), signature.SignerName, image, signature.SignedAt, signature.Role));
        }

        return document;
    }

    /// <summary>A timestamp as "local (UTC)"; an unset timestamp gives an empty string.</summary>
    public static string Stamp(System.DateTimeOffset value, CultureInfo culture) =>
        value == default ? string.Empty : value.ToLocalTime().ToString("g", culture) + " (" + value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) + ")";

    /// <summary>B / KB / MB with a culture-aware decimal.</summary>
    public static string Size(long bytes, CultureInfo culture)
    {
        // Thresholds are binary (1024). For example, 1536 bytes gives "1.5 KB" and 3,145,728 bytes
        // gives "3 MB". Kilobytes keep one optional decimal and megabytes two.
        if (bytes < 1024)
        {
            return bytes.ToString(culture) + " B";
        }
        return bytes < 1024 * 1024 ? (bytes / 1024d).ToString("0.#", culture) + " KB" : (bytes / (1024d * 1024d)).ToString("0.##", culture) + " MB";
    }
}
