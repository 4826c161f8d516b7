/*
 * Sets up the goal editor dialog by enabling tab navigation, attaching template insertion to the
 * description box, closing on the view model's request and letting Enter add a step.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>Dialog zum Anlegen/Bearbeiten eines Ziels. DataContext =
/// <see cref="GoalEditorViewModel"/> (implementiert <see cref="IEditorDialog"/>).</summary>
public partial class GoalEditorWindow : Window
{
    public GoalEditorWindow()
    {
        InitializeComponent();
        TabNavigation.Enable(this);
        TemplateTextInsertion.Attach(this.FindControl<TextBox>("DescriptionBox"));
        DataContextChanged += (_, _) =>
        {
            // The handler is attached whenever the DataContext changes, so the window closes when
            // the new view model raises RequestClose.
            if (DataContext is IEditorDialog d) d.RequestClose += Close;
        };
        var stepBox = this.FindControl<TextBox>("NewStepBox");
        // If no control named NewStepBox exists, Enter gets no special handling.
        if (stepBox is not null)
        {
            stepBox.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter && DataContext is GoalEditorViewModel vm)
                {
                    vm.AddStepCommand.Execute(null);
                    // Marking Enter as handled keeps later handlers from also reacting to that key
                    // press.
                    e.Handled = true;
                }
            };
        }
    }
}
