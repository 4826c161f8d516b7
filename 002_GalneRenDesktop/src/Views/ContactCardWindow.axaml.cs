using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class ContactCardWindow : Window
{
    public ContactCardWindow()
    {
        InitializeComponent();
        // Called after InitializeComponent, once the XAML control tree exists.
        TabNavigation.Enable(this);
        // The view model closes the window and asks for its QR code to be shown.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is not ContactCardViewModel vm) return;
            vm.RequestClose += Close;
            vm.QrRequested += preview => _ = new ContactQrWindow { DataContext = preview }.ShowDialog(this);
        };
    }
}
