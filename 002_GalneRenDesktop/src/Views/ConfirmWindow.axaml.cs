/*
 * Modal yes/no dialog that fills its title, message and button labels from the caller, can paint
 * the OK button red for destructive actions, and closes with true for OK or false for Cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace GalneRen.Desktop.Views;

public partial class ConfirmWindow : Window
{
    public ConfirmWindow()
    {
        InitializeComponent();
    }

    public ConfirmWindow(string title, string message, string okText, string cancelText, bool destructive = false) : this()
    {
        TitleText.Text = title;
        MessageText.Text = message;
        OkButton.Content = okText;
        CancelButton.Content = cancelText;

        if (destructive)
        {
            OkButton.Background = SolidColorBrush.Parse("#D9534F");
            OkButton.Foreground = Brushes.White;
        }

        // The argument passed to Close becomes the result of an awaited ShowDialog call.
        OkButton.Click += (_, _) => Close(true);
        CancelButton.Click += (_, _) => Close(false);
    }
}
