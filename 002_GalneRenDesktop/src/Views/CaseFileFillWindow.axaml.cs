/*
 * Connects the fill window to its view model so the model can close it and open signature capture,
 * focuses the name box once the window opens, and closes the window on Escape.
 */
using Avalonia.Controls;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

// Modal fill form for a case file.
public partial class CaseFileFillWindow : Window
{
    public CaseFileFillWindow()
    {
        InitializeComponent();
        Services.TabNavigation.Enable(this);

        var nameBox = this.FindControl<TextBox>("NameBox");

        DataContextChanged += (_, _) =>
        {
            if (DataContext is not CaseFileFillViewModel vm)
            {
                return;
            }

            // The signature callback below is assigned only when the view model does not already
            // have one.
            vm.RequestClose += Close;
            // Signature capture opens as a dialog owned by this window.
            vm.ShowSignatureDialog ??= ShowSignatureAsync;
        };
        // Posted to the UI dispatcher so the focus call runs after the Opened handling finishes.
        Opened += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(
            () => nameBox?.Focus());
        KeyDown += (_, e) =>
        {
            if (e.Key == Avalonia.Input.Key.Escape)
            {
                Close();
            }
        };
    }

    /// <summary>
    /// Builds a new SignatureWindow for each call and passes this window as its owner.
    /// </summary>
    private async System.Threading.Tasks.Task ShowSignatureAsync(
        DocumentSignatureViewModel vm)
        => await Services.DesktopDialogs.ShowAsync(
            new SignatureWindow { DataContext = vm }, this);
}
