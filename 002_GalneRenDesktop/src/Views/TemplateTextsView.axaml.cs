/*
 * Code-behind for a user control that loads its XAML, then passes its named layout and splitter to
 * ResizableColumn.
 */
using Avalonia.Controls;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class TemplateTextsView : UserControl
{
    public TemplateTextsView()
    {
        // Must run before Attach, because Avalonia's generated InitializeComponent assigns the
        // SplitLayout and ListSplitter fields.
        InitializeComponent();
        // Persistenter Splitter zwischen Vorlagenliste und Editor.
        ResizableColumn.Attach(SplitLayout, ListSplitter, "templates.list");
    }
}
