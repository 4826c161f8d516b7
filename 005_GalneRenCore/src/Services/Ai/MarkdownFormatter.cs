using System.Text;

namespace GalneRen.Core.Services.Ai;

/// <summary>
/// One run of inline-marked-up text, produced by <see cref="MarkdownFormatter.Parse"/>. The
/// assistant's replies arrive as plain strings that use a small Markdown subset; rich-text
/// controls (a MAUI <c>Label</c>'s <c>FormattedString</c>, an HTML <c>&lt;span&gt;</c>) want
/// inline styling instead, so one parser feeds both renderers rather than each inventing its
/// own.
/// </summary>
/// <remarks>
/// <see cref="Text"/> is already unescaped and raw — this is never an escape against injection,
/// it is just the <b>bytes</b> the renderer should ultimately show. A caller targeting HTML
/// must still escape each run itself before splicing it into markup.
/// </remarks>
public sealed record MarkdownRun(
    string Text,
    bool Bold = false,
    bool Italic = false,
    bool Code = false,
    bool LineBreak = false);

/// <summary>
/// Splits AI-assistant text into inline-marked-up <see cref="MarkdownRun"/>s. Hand-rolled
/// rather than a Markdown library: the surface is deliberately small (bold, italic, inline
/// code, bullet/numbered lists, paragraph breaks), the repo otherwise avoids third-party
/// runtime dependencies, and a library would still need an output target per platform.
/// </summary>
public static class MarkdownFormatter
{
    /// <summary>
    /// Parses <paramref name="markdown"/> into runs. Block structure (list bullets, heading
    /// collapse) is normalised on the way through; inline marks inside a line that was
    /// bolded by an <c>#</c> heading inherit the bold.
    /// </summary>
    public static IReadOnlyList<MarkdownRun> Parse(string? markdown)
    {
        var runs = new List<MarkdownRun>();
        if (string.IsNullOrEmpty(markdown))
        {
            return runs;
        }

        // Normalise CRLF and lone CR to LF first, so text in any line-ending convention splits
        // into the same lines.
        var lines = markdown.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var emitted = false;
        var pendingBlank = false;
        foreach (var raw in lines)
        {
            // Trimming the end makes a whitespace-only line count as blank, and keeps trailing
            // spaces out of the last run.
            var line = raw.TrimEnd();
            if (line.Length == 0)
            {
                // Blanks seen before the first emitted line are dropped because emitted is still
                // false, so output never starts with a break.
                if (emitted)
                {
                    // Collapse a run of blanks into one paragraph break and drop leading/
                    // trailing blanks — `Label` does not collapse them itself.
                    pendingBlank = true;
                }
                continue;
            }

            // One break separates consecutive content lines. A second break is added only when
            // blanks came between them, so any run of blank lines becomes exactly one paragraph
            // gap.
            if (emitted)
            {
                runs.Add(new MarkdownRun(string.Empty, LineBreak: true));
                if (pendingBlank)
                {
                    runs.Add(new MarkdownRun(string.Empty, LineBreak: true));
                }
            }

            pendingBlank = false;

            // A heading is just bold for this renderer.
            var bold = false;
            var heading = line;
            var hashes = 0;
            while (hashes < heading.Length && heading[hashes] == '#')
            {
                hashes++;
            }

            // A heading needs one to six '#' followed by a space. "#tag", "#######" and a line of
            // only hashes stay literal text.
            if (hashes is > 0 and <= 6 && hashes < heading.Length && heading[hashes] == ' ')
            {
                bold = true;
                heading = heading[(hashes + 1)..].TrimStart();
            }
            else
            {
                // Bullets get a '•' lead-in and numbered items keep theirs; either is emitted as
                // its own run, indented as in the source, so a single Label renders it.
                var trimmed = heading.TrimStart();
                var indent = heading.Length - trimmed.Length;
                // The bullet must be followed by a space, so "*bold*" and "-5" at the start of a
                // line are not taken as list items.
                if (trimmed.Length >= 2 && trimmed[0] is '-' or '*' or '+' && trimmed[1] == ' ')
                {
                    runs.Add(new MarkdownRun(new string(' ', indent) + "•  "));
                    heading = trimmed[2..];
                }
                else
                {
                    // A numbered item is one to three digits, then '.', then a space. For "12.
                    // Milk", digitEnd is 2, so the lead-in run is "12. " and the body is "Milk".
                    var digitEnd = trimmed.IndexOf('.');
                    if (digitEnd > 0
                        && digitEnd <= 3
                        && digitEnd + 1 < trimmed.Length
                        && trimmed[digitEnd + 1] == ' '
                        && trimmed[..digitEnd].All(char.IsDigit))
                    {
                        // The +2 keeps both the dot and its space in the lead-in run; the indent
                        // is re-added as spaces.
                        runs.Add(new MarkdownRun(new string(' ', indent) + trimmed[..(digitEnd + 2)]));
                        heading = trimmed[(digitEnd + 2)..];
                    }
                }
            }

            ParseInline(heading, bold, runs);
            emitted = true;
        }

        return runs;
    }

    /// <summary>
    /// Tokenises <c>**bold**</c>, <c>_italic_</c> / <c>*italic*</c> and <c>`code`</c>. An
    /// unclosed delimiter is emitted literally rather than swallowing the rest of the line —
    /// a half-finished mark in a streaming reply should not vanish mid-letter.
    /// </summary>
    private static void ParseInline(string text, bool bold, List<MarkdownRun> runs)
    {
        var buffer = new StringBuilder();

        void Flush(bool italic, bool code)
        {
            if (buffer.Length == 0)
            {
                return;
            }

            runs.Add(new MarkdownRun(buffer.ToString(), Bold: bold, Italic: italic, Code: code));
            buffer.Clear();
        }

        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];

            if (c == '`')
            {
                // If no closing backtick exists, IndexOf returns -1 and the check fails, so the
                // backtick falls through to the buffer as a literal.
                var close = text.IndexOf('`', i + 1);
                if (close > i)
                {
                    Flush(italic: false, code: false);
                    // Code spans are not scanned for other marks, so '*' or '_' inside backticks
                    // stays literal.
                    runs.Add(new MarkdownRun(text[(i + 1)..close], bold, Code: true));
                    // Setting i to close lets the loop's increment step past the closing backtick.
                    i = close;
                    continue;
                }
            }
            else if (c == '*' && i + 1 < text.Length && text[i + 1] == '*')
            {
                var close = text.IndexOf("**", i + 2, StringComparison.Ordinal);
                // The search starts at i+2, so "****" gives close == i+2. That yields an empty
                // bold run, not a literal.
                if (close > i + 1)
                {
                    Flush(italic: false, code: false);
                    runs.Add(new MarkdownRun(text[(i + 2)..close], Bold: true));
                    // Adding 1 here plus the loop increment skips both closing asterisks.
                    i = close + 1;
                    continue;
                }
            }
            else if (c is '*' or '_')
            {
                var close = text.IndexOf(c, i + 1);
                // Requiring close - i > 1 rejects an empty pair such as "__", which stays literal.
                if (close > i && close - i > 1)
                {
                    Flush(italic: false, code: false);
                    runs.Add(new MarkdownRun(text[(i + 1)..close], bold, Italic: true));
                    i = close;
                    continue;
                }
            }

            buffer.Append(c);
        }

        Flush(italic: false, code: false);
    }

    /// <summary>
    /// The plain-text rendering of <paramref name="markdown"/> — used where a control only
    /// takes a plain string (e.g. an accessibility label or a notification body) so the
    /// assistant's reply still reads naturally rather than with literal <c>**</c> marks.
    /// </summary>
    public static string ToPlainText(string? markdown)
    {
        var builder = new StringBuilder();
        foreach (var run in Parse(markdown))
        {
            // Each LineBreak run becomes "\n", so a paragraph gap reads as a blank line in the
            // plain text.
            builder.Append(run.LineBreak ? "\n" : run.Text);
        }

        return builder.ToString();
    }
}
