// Part of the stand-in for Markdown.Avalonia: turns Markdown text into Avalonia controls. It knows
// headings (# and underlined), paragraphs, bold, italic, strikethrough, inline code, links, bullet,
// numbered and check lists, quotes, fenced code blocks and rules.

using System.Text;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;

namespace Markdown.Avalonia;

internal static partial class MarkdownRenderer
{
    private static readonly FontFamily Mono = new("Cascadia Mono, Consolas, DejaVu Sans Mono, monospace");
    private static readonly IBrush CodeFill = new SolidColorBrush(Color.FromArgb(0x22, 0x80, 0x80, 0x80));
    private static readonly IBrush QuoteBar = new SolidColorBrush(Color.FromArgb(0x80, 0x80, 0x80, 0x80));
    private static readonly IBrush LinkBrush = new SolidColorBrush(Color.Parse("#2F6DB3"));

    [GeneratedRegex(@"^(#{1,6})\s+(.*)$")]
    private static partial Regex Heading();

    [GeneratedRegex(@"^\s*([-*_])(\s*\1){2,}\s*$")]
    private static partial Regex Rule();

    [GeneratedRegex(@"^(\s*)([-*+]|\d+[.)])\s+(.*)$")]
    private static partial Regex ListItem();

    [GeneratedRegex(@"^\[([ xX])\]\s+(.*)$")]
    private static partial Regex Check();

    public static Control Render(string markdown)
    {
        var panel = new StackPanel { Spacing = 8 };
        foreach (var block in Blocks(markdown.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')))
        {
            panel.Children.Add(block);
        }

        return panel;
    }

    private static IEnumerable<Control> Blocks(IReadOnlyList<string> lines)
    {
        var paragraph = new List<string>();
        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            var trimmed = line.Trim();

            // A line of = or - under paragraph text makes that text a heading.
            if (paragraph.Count > 0 && trimmed.Length > 0 && (trimmed.All(c => c == '=') || trimmed.All(c => c == '-')))
            {
                yield return HeadingBlock(trimmed[0] == '=' ? 1 : 2, string.Join(" ", paragraph));
                paragraph.Clear();
                continue;
            }

            if (trimmed.Length == 0 || Heading().IsMatch(trimmed) || Rule().IsMatch(line) || trimmed.StartsWith("```")
                || trimmed.StartsWith('>') || ListItem().IsMatch(line))
            {
                if (paragraph.Count > 0)
                {
                    yield return Paragraph(string.Join(" ", paragraph));
                    paragraph.Clear();
                }
            }

            if (trimmed.Length == 0)
            {
                continue;
            }

            if (Heading().Match(trimmed) is { Success: true } heading)
            {
                yield return HeadingBlock(heading.Groups[1].Length, heading.Groups[2].Value);
            }
            else if (Rule().IsMatch(line))
            {
                yield return new Border { Height = 1, Background = QuoteBar, Margin = new Thickness(0, 4) };
            }
            else if (trimmed.StartsWith("```"))
            {
                // Everything up to the closing fence (or the end) is shown as written.
                var code = new StringBuilder();
                for (i++; i < lines.Count && !lines[i].Trim().StartsWith("```"); i++)
                {
                    code.AppendLine(lines[i]);
                }

                yield return new Border
                {
                    Background = CodeFill,
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8, 6),
                    Child = new TextBlock { Text = code.ToString().TrimEnd('\n', '\r'), FontFamily = Mono, TextWrapping = TextWrapping.Wrap },
                };
            }
            else if (trimmed.StartsWith('>'))
            {
                // Consecutive quoted lines form one quote; its content is Markdown again.
                var quoted = new List<string>();
                for (; i < lines.Count && lines[i].TrimStart().StartsWith('>'); i++)
                {
                    var text = lines[i].TrimStart()[1..];
                    quoted.Add(text.StartsWith(' ') ? text[1..] : text);
                }

                i--;
                var inner = new StackPanel { Spacing = 8 };
                foreach (var block in Blocks(quoted))
                {
                    inner.Children.Add(block);
                }

                yield return new Border
                {
                    BorderBrush = QuoteBar,
                    BorderThickness = new Thickness(3, 0, 0, 0),
                    Padding = new Thickness(10, 2, 0, 2),
                    Opacity = 0.85,
                    Child = inner,
                };
            }
            else if (ListItem().Match(line) is { Success: true } item)
            {
                // In this stub, pipe tables have no branch of their own: their lines are joined
                // into a plain paragraph. Markdown.Avalonia renders them as tables.
                yield return ListEntry(item.Groups[1].Value.Replace("\t", "    ").Length / 2, item.Groups[2].Value, item.Groups[3].Value);
            }
            else
            {
                paragraph.Add(trimmed);
            }
        }

        if (paragraph.Count > 0)
        {
            yield return Paragraph(string.Join(" ", paragraph));
        }
    }

    private static Control HeadingBlock(int level, string text)
    {
        var block = Paragraph(text, FontWeight.Bold);
        block.FontSize = level switch { 1 => 24, 2 => 20, 3 => 17, _ => 15 };
        block.Margin = new Thickness(0, level <= 2 ? 6 : 2, 0, 0);
        return block;
    }

    private static Control ListEntry(int depth, string marker, string text)
    {
        // Bullets show a dot, numbered items their number and check items a box.
        var shown = char.IsDigit(marker[0]) ? marker.TrimEnd('.', ')') + "." : "•";
        if (marker.Length == 1 && !char.IsDigit(marker[0]) && Check().Match(text) is { Success: true } check)
        {
            shown = check.Groups[1].Value == " " ? "☐" : "☑";
            text = check.Groups[2].Value;
        }

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Margin = new Thickness(depth * 18, 0, 0, 0) };
        var bullet = new TextBlock { Text = shown, MinWidth = 18, Margin = new Thickness(0, 0, 4, 0) };
        var body = Paragraph(text);
        Grid.SetColumn(body, 1);
        grid.Children.Add(bullet);
        grid.Children.Add(body);
        return grid;
    }

    private static TextBlock Paragraph(string text, FontWeight weight = FontWeight.Normal)
    {
        var block = new TextBlock { TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Stretch };
        block.Inlines!.AddRange(Inlines(text, weight, FontStyle.Normal, false));
        return block;
    }

    /// <summary>
    /// The runs of one line of text. A marker only counts when its closing partner follows;
    /// otherwise it is shown as written.
    /// </summary>
    private static List<Inline> Inlines(string text, FontWeight weight, FontStyle style, bool strike)
    {
        var result = new List<Inline>();
        var plain = new StringBuilder();

        void Flush()
        {
            if (plain.Length == 0) return;
            result.Add(new Run(plain.ToString()) { FontWeight = weight, FontStyle = style, TextDecorations = strike ? TextDecorations.Strikethrough : null });
            plain.Clear();
        }

        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (c == '\\' && i + 1 < text.Length && (char.IsPunctuation(text[i + 1]) || char.IsSymbol(text[i + 1])))
            {
                plain.Append(text[++i]);
                continue;
            }

            if (c == '`' && text.IndexOf('`', i + 1) is var codeEnd and > 0)
            {
                Flush();
                result.Add(new Run(text[(i + 1)..codeEnd]) { FontFamily = Mono, Background = CodeFill, FontWeight = weight });
                i = codeEnd;
                continue;
            }

            // In this stub, the link target is dropped and the label is shown only underlined and
            // coloured, with no click action, whereas Markdown.Avalonia renders clickable links.
            // An image "![alt](url)" comes out as a plain "!" followed by the underlined alt text,
            // not as a picture.
            if (c == '[' && LinkEnd(text, i) is { } link)
            {
                Flush();
                foreach (var inline in Inlines(link.Label, weight, style, strike))
                {
                    inline.Foreground = LinkBrush;
                    inline.TextDecorations = TextDecorations.Underline;
                    result.Add(inline);
                }

                i = link.End;
                continue;
            }

            var marker = Marker(text, i);
            if (marker.Length > 0 && i + marker.Length < text.Length && !char.IsWhiteSpace(text[i + marker.Length])
                && text.IndexOf(marker, i + marker.Length, StringComparison.Ordinal) is var close and > 0
                && close > i + marker.Length && !char.IsWhiteSpace(text[close - 1]))
            {
                Flush();
                var inner = text[(i + marker.Length)..close];
                result.AddRange(marker switch
                {
                    "**" or "__" => Inlines(inner, FontWeight.Bold, style, strike),
                    "~~" => Inlines(inner, weight, style, true),
                    _ => Inlines(inner, weight, FontStyle.Italic, strike),
                });
                i = close + marker.Length - 1;
                continue;
            }

            plain.Append(c);
        }

        Flush();
        return result;
    }

    private static string Marker(string text, int i)
    {
        foreach (var marker in new[] { "**", "__", "~~", "*", "_" })
        {
            if (string.CompareOrdinal(text, i, marker, 0, marker.Length) == 0)
            {
                // An underscore inside a word (snake_case) is not emphasis.
                if (marker[0] == '_' && i > 0 && char.IsLetterOrDigit(text[i - 1])) return "";
                return marker;
            }
        }

        return "";
    }

    private static (string Label, int End)? LinkEnd(string text, int start)
    {
        var labelEnd = text.IndexOf("](", start, StringComparison.Ordinal);
        if (labelEnd < 0) return null;
        var end = text.IndexOf(')', labelEnd + 2);
        return end < 0 ? null : (text[(start + 1)..labelEnd], end);
    }
}
