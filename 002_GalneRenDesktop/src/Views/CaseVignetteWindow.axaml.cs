/*
 * Avalonia window that turns on tab navigation and closes itself when its IEditorDialog data
 * context raises RequestClose.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class CaseVignetteWindow : Window
{
    public CaseVignetteWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            // Hooked on every DataContext change, so a view model assigned after construction can
            // still close the window.
            if (DataContext is IEditorDialog dialog)
                dialog.RequestClose += Close;
        };
    }
}
