/*
 * A text-input dialog that loads its layout from XAML and then wires buttons and keys to close the
 * window with a result: Save or Enter returns the box text, never null, while Cancel or Escape
 * returns null, so callers can tell an empty answer from a cancelled one.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Schlichter Eingabedialog (Avalonia).
/// Text-Rückgabe über Close(string); Abbruch über Close(null).
/// </summary>
public partial class TextPromptWindow : Window
{
    public TextPromptWindow()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Chaining to this() loads the XAML first, so the named controls found below already exist.
    /// </summary>
    public TextPromptWindow(string title, string message, string initial) : this()
    {
        var titleText = this.FindControl<TextBlock>("TitleText")!;
        var messageText = this.FindControl<TextBlock>("MessageText")!;
        var box = this.FindControl<TextBox>("ValueBox")!;
        var ok = this.FindControl<Button>("OkButton")!;
        var cancel = this.FindControl<Button>("CancelButton")!;

        titleText.Text = title;
        messageText.Text = message;
        // An empty message hides its text block instead of leaving a blank row.
        messageText.IsVisible = message.Length > 0;
        box.Text = initial ?? "";
        ok.Content = Localization.Localizer.T("Common_Save");
        cancel.Content = Localization.Localizer.T("Common_Cancel");

        ok.Click += (_, _) => Close(box.Text ?? "");
        cancel.Click += (_, _) => Close(null);
        box.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) { Close(box.Text ?? ""); e.Handled = true; }
        };
        // Escape is handled on the window itself, so it cancels whichever control has focus.
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(null); };

        // Fokus + Vorbelegung direkt nach dem Öffnen.
        Opened += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // Posted to the UI dispatcher so focus and selection run after the Opened handler
            // returns, letting typing replace the initial text.
            box.Focus();
            box.SelectAll();
        });
    }
}
