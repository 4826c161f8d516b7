using Avalonia.Controls;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>The page a locked Pro feature opens: what it does and the way to a licence.</summary>
public partial class ProUpsellWindow : Window
{
    public ProUpsellWindow()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog dialog) dialog.RequestClose += Close;
        };
    }
}
