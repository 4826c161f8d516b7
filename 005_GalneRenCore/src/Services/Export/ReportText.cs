using System.Text;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>Flattening a <see cref="DocumentModel"/> into text, and folding edited preview text back into the model.</summary>
public static class ReportText
{
    /// <summary>
    /// The title, headings and every body line and cell of the model as one plain string — what
    /// redaction runs over and what the export preview shows. The title is marked with "# ",
    /// headings with "## ".
    /// </summary>
    public static string Flatten(DocumentModel model)
    {
        var sb = new StringBuilder();
        // The title line is followed by one blank line.
        sb.Append("# ").AppendLine(model.Title).AppendLine();
        foreach (var section in model.Sections)
        {
            if (!string.IsNullOrWhiteSpace(section.Heading))
            {
                sb.Append("## ").AppendLine(section.Heading);
            }
            foreach (var block in section.Blocks)
            {
                AppendBlock(sb, block);
            }
            // A blank line separates sections. The final TrimEnd removes the trailing one.
            sb.AppendLine();
        }
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Parses edited preview text ("# " title, "## " headings, "- " bullets, plain lines) back
    /// into sections, and replaces the model's content with the edit.
    /// </summary>
    public static void ApplyEdited(DocumentModel model)
    {
        // Blank edited text leaves the model as it is, so an empty preview cannot wipe the
        // content.
        if (string.IsNullOrWhiteSpace(model.EditedText))
        {
            return;
        }

        // The model is rebuilt from text alone. Key-value pairs and table rows come back as plain
        // paragraphs, because flattening does not mark them.
        model.Sections.Clear();
        DocumentSection? current = null;
        var bullets = new List<string>();

        void FlushBullets()
        {
            if (bullets.Count > 0 && current is not null)
            {
                // The list is copied because the shared buffer is cleared right after.
                current.Blocks.Add(new BulletListBlock(bullets.ToList()));
            }
            bullets.Clear();
        }

        // CRLF line endings are normalized to LF before splitting.
        foreach (var rawLine in model.EditedText.Replace("\r", string.Empty).Split('\n'))
        {
            var line = rawLine.TrimEnd();
            // A "## " line never matches here, since its second character is '#'. If several "# "
            // lines appear, the last one sets the title.
            if (line.StartsWith("# ", StringComparison.Ordinal))
            {
                FlushBullets();
                model.Title = line[2..].Trim();
                continue;
            }
            if (line.StartsWith("## ", StringComparison.Ordinal))
            {
                FlushBullets();
                current = new DocumentSection(line[3..].Trim());
                model.Sections.Add(current);
                continue;
            }

            // Content before the first heading goes into an untitled section.
            current ??= AddBlank(model);
            if (line.StartsWith("- ", StringComparison.Ordinal))
            {
                bullets.Add(line[2..].Trim());
                continue;
            }

            // Any non-bullet line, including an empty one, ends the current bullet list. Empty
            // lines are then dropped.
            FlushBullets();
            if (line.Length > 0)
            {
                current.Blocks.Add(new ParagraphBlock(line, false));
            }
        }
        FlushBullets();
    }

    private static DocumentSection AddBlank(DocumentModel model)
    {
        var section = new DocumentSection(string.Empty);
        model.Sections.Add(section);
        return section;
    }

    private static void AppendBlock(StringBuilder sb, DocumentBlock block)
    {
        switch (block)
        {
            case ParagraphBlock paragraph:
                sb.AppendLine(paragraph.Text);
                break;
            case BulletListBlock bullets:
                foreach (var item in bullets.Items)
                {
                    sb.Append("- ").AppendLine(item);
                }
                break;
            case KeyValueBlock pairs:
                foreach (var pair in pairs.Pairs)
                {
                    sb.Append(pair.Key).Append(": ").AppendLine(pair.Value);
                }
                break;
            case TableBlock table:
                sb.AppendLine(string.Join(" | ", table.Columns));
                foreach (var row in table.Rows)
                {
                    sb.AppendLine(string.Join(" | ", row));
                }
                break;
        }
    }
}
