/*
 * Avalonia editor window that loads its markup, calls TabNavigation.Enable on itself, and closes
 * when an IEditorDialog view model raises RequestClose.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class AppointmentEditorWindow : Window
{
    public AppointmentEditorWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);

        // Hooking DataContextChanged means a view model assigned after construction still gets its
        // RequestClose wired to Close.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog vm)
                vm.RequestClose += Close;
        };
    }
}
