/*
 * An About dialog that shows the application version and offers a manual update check through an
 * update service taken from the app's service container. The constructor hides the check button
 * unless that service exists and reports support. The click handler reports progress and the
 * outcome in localized text, and keeps the button disabled while a check is running.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.Views;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        // Loading the markup must come first, since the named controls are looked up right after
        // and the null-forgiving lookups would throw if they were missing.
        AvaloniaXamlLoader.Load(this);
        this.FindControl<TextBlock>("VersionText")!.Text = "Version " + GalneRen.Desktop.Services.AppVersionInfo.Display;

        var update = App.Services?.GetService<GalneRen.Desktop.Services.Updates.DesktopUpdateService>();
        // The button is hidden both when no service is registered and when the service reports
        // IsSupported as false.
        this.FindControl<Button>("CheckUpdatesButton")!.IsVisible = update?.IsSupported == true;
    }

    private void OnClose(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// async void fits an event handler; exceptions are caught below so none reach the UI
    /// dispatcher.
    /// </summary>
    private async void OnCheckUpdates(object sender, RoutedEventArgs e)
    {
        var update = App.Services?.GetService<GalneRen.Desktop.Services.Updates.DesktopUpdateService>();
        if (update is null) return;

        var button = this.FindControl<Button>("CheckUpdatesButton")!;
        var status = this.FindControl<TextBlock>("UpdateStatusText")!;
        button.IsEnabled = false;
        status.IsVisible = true;
        status.Text = GalneRen.Desktop.Localization.Localizer.T("Update_Checking");
        try
        {
            var result = await update.CheckNowAsync();
            // A successful check with an offer shows the offer's version. A successful check
            // without one shows up-to-date. An unsuccessful check shows check-failed.
            status.Text = result.Succeeded
                ? result.Offer is { } offer ? string.Format(GalneRen.Desktop.Localization.Localizer.T("Update_Available"), offer.Version) : GalneRen.Desktop.Localization.Localizer.T("Update_UpToDate")
                : GalneRen.Desktop.Localization.Localizer.T("Update_CheckFailed");
        }
        catch (Exception ex)
        {
            GalneRen.Desktop.Services.DesktopDiagnostics.Record(ex, "Updates.CheckNow");
            status.Text = GalneRen.Desktop.Localization.Localizer.T("Update_CheckFailed");
        }
        finally { button.IsEnabled = true; }
    }
}
