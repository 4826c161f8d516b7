using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GalneRen.Desktop.Platform;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    /// <summary>Ordner auf den aktuellen Fall zeigen lassen — Tabs anlegen ist
    /// Tab-Manager-Job; also den Tab wechseln und erneut anspringen.</summary>
    private void OnFocusFolderClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not CaseDetailViewModel vm) return;
        // Without a MainWindow ancestor whose DataContext is a MainWindowViewModel, the click does
        // nothing.
        if (this.GetVisualAncestors().OfType<MainWindow>().FirstOrDefault()
            is not { DataContext: MainWindowViewModel main } win)
            return;
        // The tab switches first, so the new-files view exists before the folder is focused there.
        main.ActiveTab = TenantTab.NewFiles;
        win.FocusFolder(vm.FolderPath);
    }

    /// <summary>Standard-App des Kernformats öffnen — analog zum Belegtab.</summary>
    private void OnOpenProtocolClick(object? sender, RoutedEventArgs e)
    {
        // Needs a selected protocol with a non-empty file path; otherwise nothing opens.
        if (DataContext is not CaseDetailViewModel vm
            || vm.SelectedProtocol is not { FilePath: { Length: > 0 } path }) return;
        // Any exception from the opener is swallowed; with no default app, the click has no
        // effect.
        try { platformOpener.OpenPath(path); } catch { /* keine Standard-App */ }
    }
}
