using System.Diagnostics;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GalneRen.Core.Entities.Health;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.State;
using GalneRen.Desktop.ViewModels;
using GalneRen.Localization;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Detail page of a single <see cref="HealthCase"/>: header (name, status,
/// facility, doctor), a list of linked documents (the case's scoped
/// <see cref="DocumentBrowserView"/>), notes, and open/close/edit actions. Loaded into
/// the frame by <see cref="Navigation.NavigationService.ShowCaseDetail"/>; the
/// back-to-the-case-list button (and Cases nav) return via
/// <see cref="Navigation.NavigationService.ShowCasesCore"/>. Thin — all data handling
/// lives in <see cref="CaseDetailViewModel"/>.
/// </summary>
public partial class CaseDetailView : UserControl
{
    /// <summary>
    /// Loads the markup; the view model arrives later through DataContext, so every handler checks
    /// its type first.
    /// </summary>
    public CaseDetailView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void OnParentTappedClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is CaseDetailViewModel vm)
        {
            // A document-parent case's only action opens its
            // referenced document (incl. the download fallback).
            if (vm.IsDocumentOnly)
            {
                vm.OpenReferencedDocumentCommand.Execute(null);
                return;
            }

            vm.EditCurrentCaseCommand.Execute(null);
        }
    }

    /// <summary>
    /// Pressing anywhere on the header, not only its Edit button, edits the current case.
    /// </summary>
    private void OnHeaderClick(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is CaseDetailViewModel vm)
        {
            vm.EditCurrentCaseCommand.Execute(null);
        }
    }

    // A file-entry row opens its scanned <see cref="CaseFileEntry"/> in a
    // viewer window (the device-gated view-only shell, resolved from the nav state).
    private void OnFileEntryRowClick(object? sender, RoutedEventArgs e)
    {
        // The Tag carries the row bound in the template; rows whose entry has no saved Id (zero or
        // below) are ignored, as are clicks with no navigation service or view model.
        if (((Button)sender!).Tag is not CaseFileEntryRow { FileEntry.Id: > 0 } row
            || NavigationState.Instance.NavigationService is not { } navigation
            || DataContext is not CaseDetailViewModel vm)
        {
            return;
        }

        try
        {
            // Blocking on the UI thread is intentional: the decrypted content must be
            // available before the viewer window is opened.
            byte[] decrypted = vm.DecryptFileEntryForViewing(row.FileEntry).GetAwaiter().GetResult();
            string displayName;

            // A failing display-name lookup falls back to the localised unknown label rather than
            // abandoning the open, since the content is already decrypted.
            try
            {
                displayName = vm.GetFileEntryDisplayNameForViewing(row.FileEntry);
            }
            catch
            {
                displayName = OfflineLabels.Get("Common_Unknown");
            }

            // IndexOf compares against a fresh list copy of FileEntries, so a row missing from it
            // yields -1, and a null Details yields 0; the viewer receives that index as given.
            int clippedEntryIndex = vm.Details?.FileEntries.ToList().IndexOf(row) ?? 0;
            navigation.ShowCaseFileEntryViewer(vm.Case, row.FileEntry, decrypted, displayName, clippedEntryIndex);
        }
        catch
        {
            // Best-effort: a missing/undecryptable file must not crash the detail page.
            Debug.WriteLine($"ORD-032: could not open saved file entry #{row.FileEntry.Id}.");
        }
    }
}
