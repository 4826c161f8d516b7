/*
 * Sets up the task editor window with tab navigation and template insertion in the description
 * box, and closes it when its editor view model requests.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class TaskEditorWindow : Window
{
    public TaskEditorWindow()
    {
        // Must run first so that DescriptionBox exists before it is attached below.
        InitializeComponent();
        Services.TabNavigation.Enable(this);
        Services.TemplateTextInsertion.Attach(DescriptionBox);
        DataContextChanged += (_, _) =>
        {
            // Only view models implementing IEditorDialog can close this window.
            if (DataContext is IEditorDialog vm) vm.RequestClose += Close;
        };
    }
}
