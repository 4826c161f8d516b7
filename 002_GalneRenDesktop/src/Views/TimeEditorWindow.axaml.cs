/*
 * Sets up the time editor window by loading its layout, enabling tab navigation and template
 * insertion in two text boxes, and wiring whichever view model becomes its data context.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

public partial class TimeEditorWindow : Window
{
    public TimeEditorWindow()
    {
        AvaloniaXamlLoader.Load(this);
        TabNavigation.Enable(this);
        // Runs after the XAML load, since the named boxes exist only once it has built the
        // controls.
        TemplateTextInsertion.Attach(this.FindControl<TextBox>("NoteBox"));
        TemplateTextInsertion.Attach(this.FindControl<TextBox>("DescriptionBox"));
        DataContextChanged += (_, _) =>
        {
            // Lets the view model close this window by raising RequestClose.
            if (DataContext is IEditorDialog ed)
                ed.RequestClose += Close;
            if (DataContext is TimeEditorViewModel vm)
                vm.OwnerWindow = this;
        };
    }
}
