/*
 * Editor window that turns on tab navigation and closes itself when its IEditorDialog view model
 * raises RequestClose.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class RateAgreementEditorWindow : Window
{
    public RateAgreementEditorWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);

        DataContextChanged += (_, _) =>
        {
            // Data contexts that are not IEditorDialog are ignored.
            if (DataContext is IEditorDialog dialog)
                dialog.RequestClose += () => Close();
        };
    }
}
