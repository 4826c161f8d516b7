/*
 * Avalonia window that closes itself whenever a data context implementing IEditorDialog raises
 * RequestClose.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class DevelopmentReportWindow : Window
{
    public DevelopmentReportWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            // Data contexts that do not implement IEditorDialog get no close hookup.
            if (DataContext is IEditorDialog dialog)
                dialog.RequestClose += Close;
        };
    }
}
