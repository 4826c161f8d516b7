using Avalonia.Controls;
using Avalonia.Interactivity;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>All birthdays of the open cases, month by month; a click opens the case.</summary>
public partial class BirthdaysWindow : Window
{
    public BirthdaysWindow()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            // Opening a case closes the list first.
            if (DataContext is BirthdaysViewModel vm) vm.CloseRequested += Close;
        };
    }

    private void OnClose(object? sender, RoutedEventArgs e) => Close();
}
