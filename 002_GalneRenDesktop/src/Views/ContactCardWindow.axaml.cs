using Avalonia.Controls;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.Views;

public partial class ContactCardWindow : Window
{
    public ContactCardWindow()
    {
        InitializeComponent();
        // Called after InitializeComponent, once the XAML control tree exists.
        TabNavigation.Enable(this);
    }
}
