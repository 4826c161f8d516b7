/*
 * A license lock window that lets the user re-check the license online, open the license
 * management windows, or drop the cached lease and continue on the free tier. Each button handler
 * first calls Begin, which sets a shared busy flag so only one action runs at a time, and the
 * handler clears that flag in its finally block. A handler closes the window with true when the
 * resulting status is no longer locked, or after the user confirms continuing free.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GalneRen.Client.Core;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.Views;

public partial class LicenseValidationWindow : Window
{
    /// <summary>
    /// Null when the parameterless constructor is used, and every handler then returns at once
    /// without doing anything.
    /// </summary>
    private readonly ILicenseService? _license;
    private bool _working;

    public LicenseValidationWindow()
    {
        InitializeComponent();
    }

    public LicenseValidationWindow(ILicenseService license) : this()
    {
        _license = license;
        // Buttons are only wired here, so a window built with the parameterless constructor has
        // inert buttons.
        this.FindControl<Button>("ValidateButton")!.Click += async (_, _) => await ValidateAsync();
        this.FindControl<Button>("ManageButton")!.Click += async (_, _) => await ManageAsync();
        this.FindControl<Button>("ContinueFreeButton")!.Click += async (_, _) => await ContinueFreeAsync();
    }

    public static bool IsLocked(LicenseStatus status)
    {
        // Locked requires both conditions: a status the reminder gate applies to but whose grace
        // level is not Expired is not locked.
        return LicenseReminderGate.Applies(status) && status.Grace == Licensing.Core.GraceLevel.Expired;
    }

    private async Task ValidateAsync()
    {
        if (_license is null || !Begin())
        {
            return;
        }

        try
        {
            var status = await _license.RefreshAsync(true);
            // If the refreshed status is still locked, the window stays open and shows the failure
            // text.
            if (!IsLocked(status))
            {
                Close(true);
                return;
            }

            ShowError(Localizer.T("LicenseValidation_Failed"));
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "LicenseValidation.Validate");
            ShowError(Localizer.T("LicenseValidation_Failed"));
        }
        finally
        {
            _working = false;
        }
    }

    private async Task ManageAsync()
    {
        if (_license is null || !Begin())
        {
            return;
        }

        try
        {
            await Services.Licensing.DesktopLicenseWindows.ShowAsync(this);
            // Status is read again after the management windows close, since the license may have
            // changed there; failures here are only recorded, with no error text shown.
            var status = await _license.GetStatusAsync();
            if (!IsLocked(status))
            {
                Close(true);
            }
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "LicenseValidation.Manage");
        }
        finally
        {
            _working = false;
        }
    }

    private async Task ContinueFreeAsync()
    {
        if (_license is null || !Begin())
        {
            return;
        }

        try
        {
            var confirmed = await new ConfirmWindow(
                    Localizer.T("LicenseValidation_ContinueFreeTitle"),
                    Localizer.T("LicenseValidation_ContinueFreeMessage"),
                    Localizer.T("LicenseValidation_ContinueFreeConfirm"),
                    Localizer.T("Common_Cancel"))
                .ShowDialog<bool?>(this);
            // A null result, from closing the dialog without choosing, counts as cancel, and the
            // finally block still clears the busy flag.
            if (confirmed != true)
            {
                return;
            }

            await _license.DiscardCachedLeaseAsync();
            // Closes with true after discarding, without checking whether the status is locked.
            Close(true);
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "LicenseValidation.ContinueFree");
            ShowError(Localizer.T("LicenseValidation_Failed"));
        }
        finally
        {
            _working = false;
        }
    }

    private bool Begin()
    {
        // A second click while an action is still awaiting is ignored; otherwise the flag is set
        // and any earlier error text is hidden.
        if (_working)
        {
            return false;
        }

        _working = true;
        this.FindControl<TextBlock>("ErrorText")!.IsVisible = false;
        return true;
    }

    private void ShowError(string text)
    {
        var block = this.FindControl<TextBlock>("ErrorText")!;
        block.Text = text;
        block.IsVisible = true;
    }
}
