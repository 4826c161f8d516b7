using GalneRen.Client.Core;
using GalneRen.Desktop.Services.Licensing;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.Services;

/// <summary>
/// The rich "upgrade to Plus/Max" prompt for a Pro gate that a FREE user reached in-app (the
/// free entitlement disables tour/voice/backup/knowledge/queue —
/// <see cref="ProFeatureCatalog"/>). Mirrors Android's <c>ProUpsellCard</c>: the "what you'd
/// get" block and an honest one-tap <b>Activate license</b> per tier that adopts a LICENSE code
/// from the clipboard and reports the precise outcome (<see cref="Licensing.LicenseActivationResult"/>).
///
/// Always a MODAL window (<see cref="ProUpsellWindow"/> owns its sizing — the host's generic
/// modal is sized for confirm dialogs). <see cref="ShowOverride"/> lets a test observe the
/// trigger without opening a window.
/// </summary>
public static class DesktopProGate
{
    /// <summary>Test seam — when set, replaces showing the modal (records the trigger).</summary>
    public static Func<ProFeature, Task>? ShowOverride { get; set; }

    /// <summary>True when the local identity's entitlement already enables the gate; a Free
    /// install stays gated → upsell.</summary>
    public static bool IsEnabled(ProFeature feature)
        => App.Services?.GetService<IFeatureGate>() is { } gate
           && ProFeatureCatalog.IsEnabled(gate, feature);

    /// <summary>True when the gate is enabled; otherwise shows the upsell and returns false. The
    /// single guard a gated action wraps — the defense-in-depth on top of the hidden control.</summary>
    public static async Task<bool> EnsureAsync(ProFeature feature)
    {
        // IsEnabled is false when there is no service provider or no IFeatureGate, so a missing
        // gate shows the upsell. After the prompt this always returns false, even if a license was
        // activated, so the user has to trigger the action again.
        if (IsEnabled(feature)) return true;
        await ShowAsync(feature);
        return false;
    }

    /// <summary>Shows the upsell for <paramref name="feature"/> (tooltip deep-link on a gated nav
    /// item). The VM captures the CURRENT clipboard now — this is a user-gesture path — so a tier
    /// chosen later still adopts the clipboard as it was at trigger time, never a racing re-read;
    /// <see cref="Licensing.DesktopProAccount.AdoptEntitlementAsync"/> compares member ids so a
    /// code minted for another member reports <c>BlockedOtherMember</c> rather than "Activated".</summary>
    public static async Task ShowAsync(ProFeature feature)
    {
        // The override replaces everything below, both the managed lookup and the window.
        if (ShowOverride is { } viaOverride)
        {
            await viaOverride(feature);
            return;
        }

        // managed (MDM) ⇒ note + no Activate; the account binds the IPC path
        // when the MDM policy carries one, so "is managed" is deployment-authoritative.
        var managed = false;
        // Without a registered DesktopProAccount, managed stays false and the prompt offers
        // Activate.
        if (App.Services?.GetService<DesktopProAccount>() is { } pro)
            try
            {
                // Resolved before the window opens; the view model receives a fixed value and does
                // not re-query while open.
                managed = await pro.UpsellIsManagedAsync();
            }
            catch (Exception ex)
            {
                // A failed lookup is recorded and the default (not managed) is kept.
                DesktopDiagnostics.Record(ex, "ProGate.Managed");
            }

        await DesktopDialogs.ShowAsync(
            new ProUpsellWindow { DataContext = new ProUpsellViewModel(feature, managed) });
    }
}
