/*
 * Window code-behind that loads its Avalonia markup, then hands itself to TabNavigation.Enable.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GalneRen.Desktop.Views;

public partial class PersonCalendarsWindow : Window
{
    public PersonCalendarsWindow()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so the markup's controls already exist when Enable
        // receives the window.
        Desktop.Services.TabNavigation.Enable(this);
    }
}
