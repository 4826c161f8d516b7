/*
 * Avalonia editor window that calls TabNavigation.Enable and closes when its IEditorDialog view
 * model raises RequestClose.
 */
using Avalonia.Controls;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.Views;

public partial class MeasureEditorWindow : Window
{
    public MeasureEditorWindow()
    {
        InitializeComponent();

        TabNavigation.Enable(this);

        DataContextChanged += (_, _) =>
        {
            // Runs on every DataContext change; a DataContext that is not an IEditorDialog is
            // ignored.
            if (DataContext is IEditorDialog editorVm)
                editorVm.RequestClose += Close;
        };
    }
}
