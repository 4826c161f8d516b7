using Avalonia.Controls;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.Services.Licensing;

/// <summary>
/// The single opener for the purchase/linking window — used both from the app settings and from
/// first-run onboarding, so one window with one ViewModel rules the whole flow.
/// </summary>
public static class DesktopLicenseWindows
{
    public static async Task ShowAsync(Window? owner = null)
    {
        var services = App.Services;
        // Before the service container exists, this opens nothing.
        if (services is null) return;

        var viewModel = services.GetRequiredService<LicenseViewModel>();
        var window = new LicenseWindow { DataContext = viewModel };
        // Not awaited, so the window appears at once and the view model fills in as loading
        // completes.
        _ = viewModel.LoadAsync();
        await DesktopDialogs.ShowAsync(window, owner);
    }
}
