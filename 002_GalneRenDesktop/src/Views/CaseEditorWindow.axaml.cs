/*
 * Enables tab navigation and template text insertion in the key info box, then closes the window
 * when its dialog view model raises RequestClose.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class CaseEditorWindow : Window
{
    public CaseEditorWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        TemplateTextInsertion.Attach(KeyInfoBox);

        // Subscribing on data context change catches a view model assigned after construction.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is IEditorDialog dialog)
                dialog.RequestClose += Close;
        };
    }
}
