/*
 * Code-behind for a support window that ties its view model's close request and a global
 * availability event to the window's lifetime. Both handlers post their work to the UI thread. The
 * copy handler checks permission again before putting the model's fallback text on the clipboard.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class SupportWindow : Window
{
    public SupportWindow()
    {
        InitializeComponent();

        DataContextChanged += (_, _) =>
        {
            // The handler is attached on every context change, so a model assigned after
            // construction still closes the window.
            if (Model is { } model) model.CloseRequested += OnCloseRequested;
        };

        // Verifiziert sich der Admin/Lizenz-Check während das Fenster schon offen ist,
        // die erlaubten Ansichten nachziehen.
        DesktopEvents.SupportAvailabilityChanged += OnAvailabilityChanged;

        // Jeder Schließweg (X, Tastatur, Taskleiste) führt hier vorbei.
        Closed += (_, _) =>
        {
            DesktopEvents.SupportAvailabilityChanged -= OnAvailabilityChanged;
            if (Model is { } model) model.CloseRequested -= OnCloseRequested;
        };
    }

    private SupportViewModel? Model => DataContext as SupportViewModel;

    /// <summary>
    /// Posting runs Close later on the UI thread instead of inside the model's event call.
    /// </summary>
    private void OnCloseRequested() =>
        Dispatcher.UIThread.Post(Close);

    private void OnAvailabilityChanged() =>
        Dispatcher.UIThread.Post(() => Model?.EnsureAllowed());

    private async void OnCopy(object? sender, RoutedEventArgs e)
    {
        // Returns without effect when there is no model, access is not allowed, the text is empty
        // or no clipboard exists.
        if (Model is not { } model || !model.EnsureAllowed()
            || model.FallbackText.Length == 0 || Clipboard is null)
            return;

        try
        {
            await Clipboard.SetTextAsync(model.FallbackText);
            // The confirmation appears only after the copy succeeds; failures are recorded instead
            // of escaping the async void handler.
            model.Message = Localizer.T("Support_Copied");
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "Support.Copy");
        }
    }
}
