using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class SignatureWindow : Window
{
    public SignatureWindow()
    {
        InitializeComponent();
        Services.TabNavigation.Enable(this);

        var pad = this.FindControl<Controls.SignaturePadControl>("Pad");
        var signer = this.FindControl<TextBox>("SignerBox");

        DataContextChanged += (_, _) =>
        {
            if (DataContext is not ISignaturePadDialog vm) return;
            vm.RequestClose += Close;
            // Without the pad, ink is never reported, so Sign stays disabled, but closing still
            // works.
            if (pad is null) return;
            vm.RenderImage = () => pad.RenderPng(2);
            vm.ClearPad = pad.Clear;
            // Keeps the view model's HasInk in step with the pad, because the Sign button's
            // enabled state and the pad hint's visibility both bind to it.
            pad.ContentChanged += (_, _) => vm.HasInk = pad.HasContent;
        };

        // Focus the name box once the window is open. Posted so Avalonia's
        // post-open focus coordination does not reclaim it.
        Opened += (_, _) => Dispatcher.UIThread.Post(
            () => signer?.Focus(NavigationMethod.Unspecified));

        // Escape closes the dialog.
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) Close();
        };
    }
}
