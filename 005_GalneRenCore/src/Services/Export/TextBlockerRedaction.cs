using System.Text;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// TextBlocker (ADR-0046): removes inline content at PDF generation time. Text inside paired
/// bracket ornaments <c>❰…❱</c> (or <c>❮…❯</c>) is hidden from the rendered document; the
/// markers themselves are removed and surrounding text keeps its order.
/// </summary>
public static class TextBlockerRedaction
{
    /// <summary>Opening marker used in the editor.</summary>
    public const char Open = '\u2770';
    /// <summary>Closing marker used in the editor.</summary>
    public const char Close = '\u2771';
    /// <summary>An alternative opening marker that is redacted the same way.</summary>
    public const char AlternateOpen = '\u276E';
    /// <summary>See <see cref="AlternateOpen"/>.</summary>
    public const char AlternateClose = '\u276F';

    /// <summary>
    /// Printed in place of hidden material by a digital masking pass. A fixed run of block characters
    /// so a short redaction does not betray its length.
    /// </summary>
    public const string Placeholder = "████";

    private static readonly char[] MarkerChars =
        [Open, Close, AlternateOpen, AlternateClose];

    /// <summary>A run of text and whether it is hidden. The visible runs concatenate to the rendered text.</summary>
    public readonly record struct Segment(string Text, bool Hidden);

    /// <summary>
    /// Whether <paramref name="text"/> contains any marker at all.
    /// </summary>
    public static bool ContainsMarkers(string text)
        => !string.IsNullOrEmpty(text) && text.IndexOfAny(MarkerChars) >= 0;

    /// <summary>
    /// Splits <paramref name="text"/> into ordered runs. A balanced pair hides whatever it encloses
    /// (nested pairs included — a nested opener does not start a new run, the outermost close does). An
    /// unmatched opener extends the hiding to the end of the paragraph (TextBlocker's fail-safe:
    /// ambiguity hides, it never exposes); an unmatched closer is dropped. The markers never survive as
    /// visible text.
    /// </summary>
    public static IReadOnlyList<Segment> Split(string? text)
    {
        // Null and empty input both yield no runs, so an empty paragraph contributes nothing to
        // the rendered text.
        if (string.IsNullOrEmpty(text))
            return [];
        // Text without markers comes back as one visible run, which saves building a buffer for
        // the common case.
        if (!ContainsMarkers(text))
            return [new Segment(text, false)];

        var segments = new List<Segment>();
        var buffer = new StringBuilder();
        // Only non-empty runs are emitted, so adjacent markers such as an empty pair or
        // back-to-back pairs leave no empty segments behind.
        void Flush(bool hidden)
        {
            if (buffer.Length > 0)
                segments.Add(new Segment(buffer.ToString(), hidden));
            buffer.Clear();
        }

        // Depth counts open pairs; text is hidden while it is above zero. Example: "a❰b❰c❱d❱e"
        // yields "a" visible, "bcd" hidden, "e" visible.
        var depth = 0;
        foreach (var c in text)
        {
            if (c is Open or AlternateOpen)
            {
                // Only the outermost opener closes the visible run; a nested opener just deepens
                // the count, so the enclosed text stays in one hidden run.
                if (depth == 0)
                    Flush(false);
                depth++;
                continue;
            }
            if (c is Close or AlternateClose)
            {
                // A closer at depth zero has nothing to match and is skipped without changing the
                // depth, so it cannot end a later hidden run early.
                if (depth > 0)
                {
                    depth--;
                    if (depth == 0)
                        Flush(true);
                }
                continue; // an unmatched closer is never shown
            }

            buffer.Append(c);
        }

        // Whatever is left in the buffer is hidden if any opener is still unmatched, so "a❰b"
        // gives "a" visible and "b" hidden.
        Flush(depth > 0); // unmatched opener → the rest of the paragraph is hidden
        return segments;
    }

    /// <summary>
    /// The rendered text with every hidden run replaced by <see cref="Placeholder"/>.
    /// </summary>
    public static string Mask(string? text)
    {
        // Text without markers is returned unchanged, and null becomes an empty string rather than
        // a null.
        if (string.IsNullOrEmpty(text) || !ContainsMarkers(text))
            return text ?? string.Empty;
        var sb = new StringBuilder(text.Length);
        foreach (var segment in Split(text))
            sb.Append(segment.Hidden ? Placeholder : segment.Text);
        return sb.ToString();
    }

    /// <summary>Nullable convenience over <see cref="Mask"/>.</summary>
    public static string? MaskNullable(string? text) => text is null ? null : Mask(text);

    /// <summary>
    /// Produces a masked render-time copy of the document model (ADR-0048,
    /// TextblockerRegeln.md §4.2 / §11.1): the title, section headings, every text field of the
    /// text-bearing blocks, the signatures, the branding fields and the free-text metadata fields
    /// have their hidden runs replaced; the edited text is dropped from the copy.
    /// </summary>
    public static DocumentModel MaskDocument(DocumentModel model)
    {
        // The masking below assigns into the copy, so the caller's model keeps its unmasked text
        // only if the clone is independent of it.
        var masked = model.CloneForRender();
        masked.Title = Mask(masked.Title);
        // The edited text is cleared outright instead of masked, so the copy carries none of it.
        masked.EditedText = null;
        masked.Metadata = MaskMetadata(masked.Metadata);
        if (masked.Branding is { } branding)
        {
            branding.OrganizationName = MaskNullable(branding.OrganizationName);
            branding.Address = MaskNullable(branding.Address);
            branding.Contact = MaskNullable(branding.Contact);
            branding.FooterNote = MaskNullable(branding.FooterNote);
        }
        foreach (var section in masked.Sections)
        {
            section.Heading = Mask(section.Heading);
            for (var i = 0; i < section.Blocks.Count; i++)
                section.Blocks[i] = MaskBlock(section.Blocks[i]);
        }
        // Signatures are records replaced through with-expressions, so every other signature field
        // is carried over unchanged.
        for (var i = 0; i < masked.Signatures.Count; i++)
            masked.Signatures[i] = masked.Signatures[i] with
            {
                Label = Mask(masked.Signatures[i].Label),
                Name = MaskNullable(masked.Signatures[i].Name)
            };
        return masked;
    }

    /// <summary>
    /// A block with every text field masked (ADR-0048). Paragraphs, bullet lists, key/value
    /// blocks and tables change; any other block is returned as it is (§4.2).
    /// </summary>
    public static DocumentBlock MaskBlock(DocumentBlock block) => block switch
    {
        ParagraphBlock b => b with { Text = Mask(b.Text) },
        BulletListBlock b => new BulletListBlock(b.Items.Select(Mask).ToList()),
        KeyValueBlock b => new KeyValueBlock(b.Pairs
            .Select(pair => new KeyValuePair<string, string>(Mask(pair.Key), Mask(pair.Value))).ToList()),
        TableBlock b => new TableBlock(b.Columns.Select(Mask).ToList(),
            b.Rows.Select(r => (IReadOnlyList<string>)r.Select(Mask).ToList()).ToList(),
            MaskNullable(b.Caption)),
        _ => block
    };

    /// <summary>
    /// A new metadata object is built field by field, so any field not listed here is left at its
    /// default in the masked copy.
    /// </summary>
    private static DocumentMetadata MaskMetadata(DocumentMetadata m) => new()
    {
        // Identifiers, dates, versions and origin names are copied; the free-text fields
        // (case reference and alias, document type label, author, subject) are masked (§4.3).
        TechnicalDocumentId = m.TechnicalDocumentId,
        CaseReference = MaskNullable(m.CaseReference),
        CaseAlias = MaskNullable(m.CaseAlias),
        DocumentTypeId = m.DocumentTypeId,
        DocumentTypeLabel = MaskNullable(m.DocumentTypeLabel),
        DocumentDate = m.DocumentDate,
        PeriodFrom = m.PeriodFrom,
        PeriodTo = m.PeriodTo,
        WorkerId = m.WorkerId,
        OrganizationId = m.OrganizationId,
        TemplateId = m.TemplateId,
        TemplateVersion = m.TemplateVersion,
        DocumentVersion = m.DocumentVersion,
        Language = m.Language,
        Author = MaskNullable(m.Author),
        Subject = MaskNullable(m.Subject),
        Creator = m.Creator,
        Producer = m.Producer
    };
}
