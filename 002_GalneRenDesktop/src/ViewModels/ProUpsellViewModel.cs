/*
 * Backs a full-page offer for one professional feature. The constructor loads the heading, body,
 * benefit list and note as localized text chosen by the feature and by whether the install is
 * managed. The Subscribe command raises RequestClose and then awaits the replaceable OpenLicense
 * delegate, which by default shows the license dialog.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Client.Core;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Services.Licensing;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Vollbildseite „Focus Professional Feature“ (ADR024): kein Popup — jede
/// Pro-Funktion im Desktop-Modus öffnet diese eigene Seite in einer Reiterkarte.
/// Die Aktivierung läuft über die Eigene-Kanzlei-Lizenz (DesktopLicenseWindows).</summary>
[SuppressMessage("Performance",
    "CA1822:Eigenschaft kann als statisch markiert werden",
    Justification = "Benefits ist eine XAML-Bindung.")]
public sealed partial class ProUpsellViewModel : ViewModelBase, IEditorDialog, IUnsavedChangesSource
{
    public ProUpsellViewModel(ProFeature feature, bool managed = false)
    {
        Heading = Localizer.T(ProFeatureCatalog.TitleKey(feature));
        Body = Localizer.T(ProFeatureCatalog.BodyKey(feature));
        // The benefits come from one localized string split at line breaks, with blank lines
        // dropped and entries trimmed, so "A\n\n B " gives ["A", "B"].
        Benefits = Localizer.T(ProFeatureCatalog.BenefitsKey(feature)).Split(
            '\n',
            System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        IsManaged = managed;
        Note = Localizer.T(managed ? "Pro_ManagedNote" : "Pro_DesktopNote");
        OpenLicense = () => DesktopLicenseWindows.ShowAsync(null);
    }

    /// <summary>
    /// The page holds no edits, so closing it never has anything to keep.
    /// </summary>
    public bool HasUnsavedChanges => false;

    public event Action? RequestClose;

    public string Heading { get; }
    public string Body { get; }
    public IReadOnlyList<string> Benefits { get; }
    public bool IsManaged { get; }
    /// <summary>
    /// Managed installs get only the note and no subscribe action.
    /// </summary>
    public bool CanSubscribe => !IsManaged;
    public string Note { get; }

    /// <summary>Öffnet den Lizenz-Dialog (DesktopLicenseWindows); setzbar für Tests.</summary>
    public Func<Task> OpenLicense { get; set; }

    [RelayCommand]
    private async Task Subscribe()
    {
        // The page asks to close before the license dialog is awaited, so the close request does
        // not wait for the dialog to finish.
        RequestClose?.Invoke();
        await OpenLicense();
    }

    [RelayCommand]
    private void MoreInfo() => DesktopFiles.OpenUrl("https://info.example");

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
