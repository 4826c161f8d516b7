using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Floating dialogue-phrase picker. Closes when its view model requests it or on Escape.
/// </summary>
public partial class ActivityPhrasePickerWindow : Window
{
    public ActivityPhrasePickerWindow()
    {
        InitializeComponent();
        Services.TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is ViewModels.IEditorDialog dlg) dlg.RequestClose += Close;
        };

        var query = this.FindControl<TextBox>("QueryBox");
        // Focus is posted so it runs after Opened returns; if no QueryBox is found, query is null
        // and nothing gets focus.
        Opened += (_, _) => Dispatcher.UIThread.Post(() => query?.Focus());
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
    }
}
