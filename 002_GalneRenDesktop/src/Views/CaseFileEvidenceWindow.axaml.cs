/*
 * Avalonia window that closes on Escape or when its view model asks, and gives that view model a
 * clipboard-copy function.
 */
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;

namespace GalneRen.Desktop.Views;

public partial class CaseFileEvidenceWindow : Window
{
    public CaseFileEvidenceWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            if (DataContext is CaseFileEvidenceViewModel vm)
            {
                vm.RequestClose += Close;
                // ??= assigns only when the view model has no copy delegate yet, so one it already
                // has is kept.
                vm.CopyToClipboard ??= CopyAsync;
            }
        };
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) Close();
        };
    }

    private Task CopyAsync(string text)
    {
        var clip = TopLevel.GetTopLevel(this)?.Clipboard;
        // Without a top level or clipboard, the copy finishes at once and nothing is copied.
        return clip is null ? Task.CompletedTask : clip.SetTextAsync(text);
    }
}
