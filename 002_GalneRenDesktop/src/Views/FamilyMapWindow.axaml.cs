/*
 * Window that closes itself when a data context implementing IEditorDialog raises its close
 * request.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class FamilyMapWindow : Window
{
    public FamilyMapWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        // The data context can be set after construction, so the hook is attached whenever it
        // changes rather than here.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog d)
                d.RequestClose += Close;
        };
    }
}
