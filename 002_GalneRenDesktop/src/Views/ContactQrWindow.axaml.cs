using Avalonia.Controls;
using Avalonia.Interactivity;

namespace GalneRen.Desktop.Views;

/// <summary>Zeigt einen Kontakt-Code als QR-Darstellung (zum Scannen am Handy).</summary>
public partial class ContactQrWindow : Window
{
    /// <summary>
    /// DataContext must provide DisplayName, Subtitle, HasSubtitle and QrImage.
    /// </summary>
    public ContactQrWindow() => InitializeComponent();

    /// <summary>
    /// Referenced by name from the XAML button's Click.
    /// </summary>
    private void OnClose(object? sender, RoutedEventArgs e) => Close();
}
