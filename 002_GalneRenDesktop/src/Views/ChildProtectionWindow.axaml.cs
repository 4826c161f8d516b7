/*
 * Window that enables tab navigation and closes itself when an IEditorDialog view model assigned
 * as its DataContext raises RequestClose.
 */
namespace GalneRen.Desktop.Views;

public partial class ChildProtectionWindow : Avalonia.Controls.Window
{
    public ChildProtectionWindow()
    {
        InitializeComponent();
        GalneRen.Desktop.Services.TabNavigation.Enable(this);
        this.DataContextChanged += (_, _) =>
        {
            // A DataContext that doesn't implement IEditorDialog gets no close wiring.
            if (this.DataContext is GalneRen.Desktop.ViewModels.IEditorDialog vm)
                vm.RequestClose += this.Close;
        };
    }
}
