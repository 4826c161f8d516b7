using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Dedicated import window for cases, intentionally separate from MainWindow so the import UI
/// never merges into the main window.
/// </summary>
public partial class CaseImportWindow : Window
{
    public CaseImportWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds an item that shows its data context as wrapping text in the primary text colour.
    /// </summary>
    private static Control BuildWrappedTextItem()
    {
        var textBlock = new TextBlock();
        // An empty Binding takes the item's data context itself as the text, so each list entry
        // shows its own value.
        textBlock.Bind(TextBlock.TextProperty, new Binding());
        textBlock.TextWrapping = TextWrapping.Wrap;
        // Bound as a dynamic resource so the colour follows theme changes while the window is
        // open.
        textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimary"));
        return textBlock;
    }
}
