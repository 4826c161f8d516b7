// Stands in for Markdown.Avalonia.Full's MarkdownScrollViewer (namespace Markdown.Avalonia.Full):
// the same viewer under the name the full package gives it.

namespace Markdown.Avalonia.Full;

public class MarkdownScrollViewer : global::Markdown.Avalonia.MarkdownScrollViewer
{
}
