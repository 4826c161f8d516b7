/*
 * Avalonia window code-behind that loads its markup, calls TabNavigation.Enable on itself, and
 * closes when an IEditorDialog data context raises RequestClose.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class InvoiceIssuerWindow : Window
{
    public InvoiceIssuerWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);

        // Close when the dialog's view model asks for it.
        DataContextChanged += (_, _) =>
        {
            // Other data context types get no close hook.
            if (DataContext is IEditorDialog dialog)
                dialog.RequestClose += Close;
        };
    }
}
