/*
 * Code-behind that loads the window's controls and lets its dialog view model close it.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

// Handover dialog: colleague picker, keep-access option and preview.

namespace GalneRen.Desktop.Views;

public partial class CaseTransferWindow : Window
{
    public CaseTransferWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        DataContextChanged += (_, _) =>
        {
            // Data contexts not implementing IEditorDialog are ignored, leaving the window open.
            if (DataContext is IEditorDialog vm) vm.RequestClose += Close;
        };
    }
}
