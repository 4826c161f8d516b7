/*
 * Onboarding window that, once given an OnboardingViewModel, answers its server request by showing
 * a modal connection dialog, then refreshes the view model's connection state and pulls the
 * profile from the server.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.Views;

public partial class OnboardingWindow : Window
{
    public OnboardingWindow()
    {
        AvaloniaXamlLoader.Load(this);
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is OnboardingViewModel vm)
                vm.ServerRequested += OpenServerDialog;
        };
    }

    private async void OpenServerDialog()
    {
        var serverVm = App.Services.GetRequiredService<ServerConnectViewModel>();
        var dlg = new ServerConnectWindow { DataContext = serverVm };
        await dlg.ShowDialog(this);

        // The data context is checked again after the dialog closes; if it is no longer an
        // OnboardingViewModel, nothing is refreshed.
        if (DataContext is not OnboardingViewModel onboardingVm) return;
        onboardingVm.RefreshServerConnected();
        await onboardingVm.PullProfileFromServerAsync();
    }
}
