/*
 * Produces the JSON export of a document model as UTF-8 bytes. Render first applies the text
 * redaction to the whole model, then builds an anonymous payload covering metadata, sections,
 * signatures, the free-form data tree and the optional identification, and serializes it with the
 * shared Options. Blocks are mapped to flat objects tagged with a type string. The data tree is
 * turned into a JsonNode and walked recursively so its string values get the same masking as the
 * rest of the document.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;

// ============================================================================
// modules/GalneRen.Documents.Rendering/JsonRenderer.cs
//
// Maschinenlesbare Darstellung des geltenden DocumentModel – neben Text und
// Tabellen auch Feldinhalte und Unterschriftsdaten. Das UI entscheidet nicht,
// was darin steht.
// ============================================================================

namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>JSON-Ansicht des Dokumentmodells (stabile camelCase-Schluessel).</summary>
public sealed class JsonRenderer : IDocumentRenderer
{
    /// <summary>
    /// Used both for the final payload and for turning the data tree into nodes. No naming policy
    /// is set, so payload keys come out exactly as spelled in the anonymous types, and data keys
    /// keep the data object's own property names.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        // Deutsche Umlaute lesbar statt als Escapes.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// This renderer handles only the Json format.
    /// </summary>
    public IReadOnlySet<ExportFormat> SupportedFormats { get; } =
        new HashSet<ExportFormat> { ExportFormat.Json };

    /// <summary>
    /// Masking runs before anything is read from the model, so every field copied into the payload
    /// below already carries the redaction.
    /// </summary>
    public byte[] Render(DocumentModel source, ExportFormat format)
    {
        // Textsperrung gilt in allen Formaten gleich.
        var document = TextBlockerRedaction.MaskDocument(source);

        // No ignore condition is set, so null values such as a missing periodFrom or a missing
        // identification are written as explicit JSON nulls rather than left out.
        var payload = new
        {
            schemaVersion = "1.0",
            application = "GalneRen",
            type = document.DocumentTypeId,
            title = document.Title,
            status = document.Status.ToString().ToLowerInvariant(),
            date = document.Date.ToString("yyyy-MM-dd"),
            periodFrom = document.PeriodFrom?.ToString("yyyy-MM-dd"),
            periodTo = document.PeriodTo?.ToString("yyyy-MM-dd"),
            caseRef = document.Metadata.CaseReference,
            version = document.Metadata.DocumentVersion,
            language = document.Language,
            draft = document.Watermark == WatermarkKind.Draft,
            sections = document.Sections.Select(s => new
            {
                heading = s.Heading,
                blocks = s.Blocks.Select(MapBlock).ToArray(),
            }).ToArray(),
            signatures = document.Signatures.Select(sf => new
            {
                label = sf.Label,
                fullName = sf.Name,
                arbg = sf.QualificationText,
                placeAndDate = sf.PlaceAndDateText,
                signed = sf.Signed,
            }).ToArray(),

            // Maschinenlesbare Feldinhalte – nach der Sperrung oben.
            data = MaskData(document.Data),

            // Identifikation: Nummer + Version + Pruefsumme im Export –
            // dieselbe Nummer wie im PDF/HTML und zur Verifikation.
            identification = document.Identification is { } id
                ? new
                {
                    number = id.Number,
                    version = id.Version,
                    previousNumber = id.PreviousNumber,
                    exportedAt = id.ExportedAt.ToString("O"),
                    contentSha256 = id.ContentSha256,
                    method = DocumentIdentification.Canonicalization,
                    verificationUrl = id.VerificationUrl,
                }
                : null,
        };

        return JsonSerializer.SerializeToUtf8Bytes(payload, Options);
    }

    /// <summary>Maskiert die string-Werte des Data-Baums mit derselben
    /// Textsperrung wie der Rest des Dokuments.</summary>
    private static JsonNode? MaskData(object? data)
    {
        // A missing data object becomes "data": null in the output.
        if (data is null)
        {
            return null;
        }
        var node = JsonSerializer.SerializeToNode(data, Options);

        // MaskChildren can only replace children of a container. A data object that serializes to
        // a bare string is therefore masked and replaced here, at the root.
        if (node is JsonValue value && value.TryGetValue<string>(out var text))
        {
            return JsonValue.Create(TextBlockerRedaction.Mask(text));
        }

        // The walk changes the node tree in place, so the same root node is returned after it
        // finishes.
        MaskChildren(node);
        return node;
    }

    /// <summary>
    /// Values that are not strings, such as numbers, booleans or nulls, match no case here and are
    /// left unchanged.
    /// </summary>
    private static void MaskChildren(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                // The keys are copied into a list first, because assigning through obj[key] would
                // otherwise change the object while it is being enumerated.
                foreach (var key in obj.Select(p => p.Key).ToList())
                {
                    if (obj[key] is JsonValue val && val.TryGetValue<string>(out var s))
                    {
                        obj[key] = JsonValue.Create(TextBlockerRedaction.Mask(s));
                    }
                    else
                    {
                        MaskChildren(obj[key]);
                    }
                }
                break;
            case JsonArray arr:
                // An index loop is used so each string element can be replaced at its own
                // position.
                for (var i = 0; i < arr.Count; i++)
                {
                    if (arr[i] is JsonValue val && val.TryGetValue<string>(out var s))
                    {
                        arr[i] = JsonValue.Create(TextBlockerRedaction.Mask(s));
                    }
                    else
                    {
                        MaskChildren(arr[i]);
                    }
                }
                break;
        }
    }

    /// <summary>Blöcke als flache, typisierte Objekte – kein Layout, nur Inhalt.</summary>
    private static object MapBlock(DocumentBlock block) => block switch
    {
        ParagraphBlock p => new { type = "paragraph", text = p.Text },
        BulletListBlock l => new { type = "list", items = l.Items },
        KeyValueBlock kv => new
        {
            type = "fields",
            pairs = kv.Pairs.Select(x => new { key = x.Key, value = x.Value }).ToArray(),
        },
        TableBlock t => new
        {
            type = "table",
            caption = t.Caption,
            columns = t.Columns,
            rows = t.Rows,
        },
        PageBreakBlock => new { type = "pagebreak" },
        _ => new { type = "unknown" },
    };
}
