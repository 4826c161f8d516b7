/*
 * Builds a document model from a rich note by walking its blocks in order. Text blocks go through
 * AppendText, which turns each line into a heading, bullet or paragraph. Ink blocks become image
 * blocks, with the bytes supplied by the caller's resolveImage delegate. The current section is
 * passed into AppendText and handed back, so text and images keep filling one section until a
 * heading opens a new one. StripInline removes bold and italic markers from every heading, bullet
 * and paragraph.
 */
using System.Text.RegularExpressions;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Rendert eine Freie-Text-Notiz als Dokument: der Textteil wird in Sektions- und
/// Absatz-Elemente übersetzt, die Handschrift-Blöcke werden als Bilder eingesetzt.
/// </summary>
public static partial class RichNoteDocumentBuilder
{
    [GeneratedRegex(@"\*\*(.+?)\*\*")]
    private static partial Regex BoldMarkers();

    /// <summary>
    /// The lookarounds stop a marker that touches a letter or digit from matching, so "a_b_c" stays
    /// as it is. The opening and closing marker may be different characters.
    /// </summary>
    [GeneratedRegex(@"(?<![\p{L}\p{N}])[_*](.+?)[_*](?![\p{L}\p{N}])")]
    private static partial Regex ItalicMarkers();

    public static DocumentModel Build(
        string title,
        RichNote note,
        Func<RichNoteInkBlock, byte[]?> resolveImage,
        DateOnly date)
    {
        var model = new DocumentModel
        {
            DocumentTypeId = "free-text",
            Title = string.IsNullOrWhiteSpace(title) ? "Notiz" : title.Trim(),
            Date = date,
            Status = DocumentStatusLevel.Final,
        };
        model.Metadata.DocumentTypeId = "free-text";
        model.Metadata.DocumentDate = date;

        DocumentSection? current = null;
        foreach (var block in note.Blocks)
        {
            switch (block)
            {
                case RichNoteTextBlock text:
                    current = AppendText(model, current, text.Text);
                    break;
                case RichNoteInkBlock ink:
                    var png = resolveImage(ink);
                    // If the resolver returns null or no bytes, the ink block is skipped and opens
                    // no section.
                    if (png is not { Length: > 0 })
                        continue;
                    current ??= AddSection(model, string.Empty);
                    current.Blocks.Add(new ImageBlock(png, ink.Width, ink.Height));
                    break;
            }
        }

        // Makes sure even an empty note, or one whose images all fail to resolve, yields one
        // section.
        if (model.Sections.Count == 0)
            AddSection(model, string.Empty);

        return model;
    }

    /// <summary>
    /// Übersetzt Textzeilen in Dokument-Elemente: Markdown-Rubriken werden zu Überschriften,
    /// "- "- und "* "-Zeilen zu Aufzählungen, Markdown-Auszeichnung wird entfernt.
    /// </summary>
    public static DocumentSection? AppendText(
        DocumentModel model, DocumentSection? current, string text)
    {
        // Blank text leaves the current section unchanged.
        if (string.IsNullOrWhiteSpace(text))
            return current;

        var bullets = new List<string>();

        // Consecutive bullet lines are collected into a single list block. A heading, a plain line
        // or a blank line ends the list.
        void FlushBullets()
        {
            if (bullets.Count > 0 && current is not null)
                current.Blocks.Add(new BulletListBlock([.. bullets]));
            bullets.Clear();
        }

        foreach (var rawLine in text.Replace("\r", string.Empty).Split('\n'))
        {
            var line = rawLine.TrimEnd();
            // Only one or two hashes followed by a space count as a heading, so "### x" becomes a
            // paragraph.
            if (line.StartsWith("## ", StringComparison.Ordinal) ||
                line.StartsWith("# ", StringComparison.Ordinal))
            {
                FlushBullets();
                // For example, "## Plan" loses its hashes and spaces and becomes the heading
                // "Plan".
                current = AddSection(model, StripInline(line.TrimStart('#').Trim()));
            }
            else
            {
                current ??= AddSection(model, string.Empty);
                if (line.StartsWith("- ", StringComparison.Ordinal) ||
                    line.StartsWith("* ", StringComparison.Ordinal))
                {
                    bullets.Add(StripInline(line[2..].Trim()));
                }
                else
                {
                    FlushBullets();
                    if (line.Length == 0)
                        continue;
                    // For example, "_Hinweis_" is flagged as a callout, and its text becomes
                    // "Hinweis" once stripped.
                    var isCallout = line.StartsWith("_", StringComparison.Ordinal)
                                    && line.EndsWith("_", StringComparison.Ordinal)
                                    && line.Length > 2;
                    current.Blocks.Add(new ParagraphBlock(StripInline(line), isCallout));
                }
            }
        }

        FlushBullets();
        return current;
    }

    /// <summary>
    /// Entfernt die einfache Markdown-Auszeichnung für Fett- und Kursivschrift.
    /// </summary>
    public static string StripInline(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        // Bold is stripped first so that double asterisks are removed as a pair, not read as
        // italic markers.
        var stripped = BoldMarkers().Replace(text, "$1");
        stripped = ItalicMarkers().Replace(stripped, "$1");
        return stripped;
    }

    private static DocumentSection AddSection(DocumentModel model, string heading)
    {
        var section = new DocumentSection(heading);
        model.Sections.Add(section);
        return section;
    }
}
