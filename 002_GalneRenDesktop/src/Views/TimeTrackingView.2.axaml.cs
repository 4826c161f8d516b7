// GalneRen – Desktop Views

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GalneRen.Client.Core.Services;

namespace GalneRen.Desktop.Views;

public partial class TimeTrackingView : UserControl
{
    public TimeTrackingView()
    {
        InitializeComponent();
    }

    private void OnPendingSignatureTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        // A tap only acts when the DataContext is a TimeTrackingViewModel; a null or other context
        // makes it do nothing.
        if (DataContext is GalneRen.Desktop.ViewModels.TimeTrackingViewModel viewModel)
        {
            // The task is discarded, so the handler returns without awaiting the open.
            _ = viewModel.OpenLatestPendingSignatureAsync();
        }
    }
}
