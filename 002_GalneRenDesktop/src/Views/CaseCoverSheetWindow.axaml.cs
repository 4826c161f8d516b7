/*
 * Loads the cover-sheet window's XAML layout, enables tab navigation, and closes the window
 * whenever its editor-dialog view model raises RequestClose.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class CaseCoverSheetWindow : Window
{
    public CaseCoverSheetWindow()
    {
        AvaloniaXamlLoader.Load(this);
        TabNavigation.Enable(this);

        // Wired on each DataContext change, so a view model assigned after construction still gets
        // hooked up; contexts that are not IEditorDialog are ignored.
        DataContextChanged += (_, __) =>
        {
            if (DataContext is IEditorDialog vm)
                vm.RequestClose += Close;
        };
    }
}
