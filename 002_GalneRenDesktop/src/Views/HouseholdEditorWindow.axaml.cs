/*
 * Hosts an editor window that closes itself when its view model, an IEditorDialog, raises
 * RequestClose.
 */
using Avalonia.Controls;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class HouseholdEditorWindow : Window
{
    public HouseholdEditorWindow()
    {
        InitializeComponent();
        Services.TabNavigation.Enable(this);
        // Wiring happens on each data-context change, so a view model assigned after construction
        // still gets subscribed.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog dlg)
                dlg.RequestClose += Close;
        };
    }
}
