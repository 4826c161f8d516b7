using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>
/// 'Compose e-invoice' window: wires TabNavigation and subscribes to RequestClose
/// of the dialog view model.
/// </summary>
public partial class EInvoiceWindow : Window
{
    public EInvoiceWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        // The view model can be assigned after construction, so RequestClose is hooked whenever
        // DataContext changes.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog vm)
                vm.RequestClose += Close;
        };
    }
}
