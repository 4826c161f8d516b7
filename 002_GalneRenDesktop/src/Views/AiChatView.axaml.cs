/*
 * Keeps the chat scroll area pinned to its end when the current view model asks, moving that
 * subscription whenever the data context is replaced.
 */
using Avalonia.Controls;
using GalneRen.Desktop.ViewModels;
using Avalonia.Threading;

namespace GalneRen.Desktop.Views;

public partial class AiChatView : UserControl
{
    private AiChatViewModel? _vm;

    public AiChatView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, System.EventArgs e)
    {
        // Unhooking the previous view model stops it from scrolling this view after it is
        // replaced.
        if (_vm != null)
        {
            _vm.ScrollToEndRequested -= ScrollToEnd;
        }

        _vm = DataContext as AiChatViewModel;
        if (_vm != null)
        {
            _vm.ScrollToEndRequested += ScrollToEnd;
        }
    }

    private void ScrollToEnd()
    {
        // Posting lets the request arrive from any thread and delays the scroll until work already
        // queued on the UI thread has run.
        Dispatcher.UIThread.Post(() =>
        {
            var sv = this.FindControl<ScrollViewer>("ChatScroll");
            sv?.ScrollToEnd();
        });
    }
}
