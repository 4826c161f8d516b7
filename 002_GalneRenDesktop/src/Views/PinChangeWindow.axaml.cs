/*
 * Hosts the PIN change view: once a PinChangeViewModel becomes its DataContext, the window closes
 * when the model requests it and starts the model's activation.
 */
namespace GalneRen.Desktop.Views;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.Services;

public partial class PinChangeWindow : Window
{
    public PinChangeWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is not ViewModels.PinChangeViewModel vm) return;
            vm.RequestClose += Close;
            // Activation runs without being awaited, so the handler returns at once.
            _ = vm.ActivateAsync();
        };
    }
}
