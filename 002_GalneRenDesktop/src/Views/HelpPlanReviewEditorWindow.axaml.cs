/*
 * Avalonia window that wires shared helpers at construction and closes when its editor view model
 * asks.
 */
using Avalonia.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class HelpPlanReviewEditorWindow : Window
{
    public HelpPlanReviewEditorWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        TemplateTextInsertion.Attach(SummaryBox);
        DataContextChanged += (_, _) =>
        {
            // Subscribing on DataContext change lets a view model set after construction still
            // close the window.
            if (DataContext is IEditorDialog dialog) dialog.RequestClose += Close;
        };
    }
}
