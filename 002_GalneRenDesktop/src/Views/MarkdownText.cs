using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using GalneRen.Core.Services.Ai;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Renders a small markdown subset (bold, italic, inline code, line breaks) into a
/// <see cref="TextBlock"/>'s inlines. Used for the chat bubbles — the model emits
/// **bold**, *italic* and `code` too often to leave them literal.
/// </summary>
public static class MarkdownText
{
    public static readonly AttachedProperty<string?> MarkdownProperty =
        AvaloniaProperty.RegisterAttached<TextBlock, string?>("Markdown", typeof(MarkdownText));

    public static void SetMarkdown(TextBlock element, string? value) =>
        element.SetValue(MarkdownProperty, value);

    public static string? GetMarkdown(TextBlock element) => element.GetValue(MarkdownProperty);

    static MarkdownText()
    {
        // Every change of the attached property rebuilds all inlines from scratch.
        MarkdownProperty.Changed.AddClassHandler<TextBlock>(
            (element, args) => Render(element, args.NewValue as string));
    }

    private static void Render(TextBlock element, string? markdown)
    {
        // Clearing comes before the empty check, so setting null or "" removes the previous text
        // instead of leaving it shown.
        element.Inlines?.Clear();
        if (string.IsNullOrEmpty(markdown))
        {
            return;
        }

        foreach (var run in MarkdownFormatter.Parse(markdown))
        {
            if (run.LineBreak)
            {
                element.Inlines!.Add(new LineBreak());
                continue;
            }

            var inline = new Run(run.Text);
            // The flags are independent, so one run can be bold, italic and code at once.
            if (run.Bold)
            {
                inline.FontWeight = FontWeight.SemiBold;
            }

            if (run.Italic)
            {
                inline.FontStyle = FontStyle.Italic;
            }

            if (run.Code)
            {
                // Comma-separated fallback list; the first font available on the platform is used.
                inline.FontFamily = new FontFamily("Menlo,Consolas,monospace");
            }

            element.Inlines!.Add(inline);
        }
    }
}
