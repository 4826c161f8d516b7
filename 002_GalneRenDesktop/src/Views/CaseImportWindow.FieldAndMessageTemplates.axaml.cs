/*
 * Builds two data templates in code for the import window: one for a single validation message
 * line and one for a labelled input field. Each template creates new controls for every item and
 * binds them by property name to the item in its data context. A field item is expected to expose
 * Prompt, Required, Answer, Date, ChoiceLabels, ChoiceIndex, IsText, IsDate, IsChoice, Error and
 * HasError.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace GalneRen.Desktop.Views;

public partial class CaseImportWindow : Window
{
    /// <summary>
    /// One immutable brush is created once and shared by every control both templates build.
    /// </summary>
    private static readonly IBrush ErrorBrush = new ImmutableSolidColorBrush(0xFFB3402F);

    // A single validation message line.
    private static readonly FuncDataTemplate<object?> MessageTemplate = new((_, _) =>
    {
        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Foreground = ErrorBrush
        };
        // A path-less binding targets the data context itself, so each message item is shown as
        // its own text.
        message.Bind(TextBlock.TextProperty, new Binding());
        return message;
    });

    // A labelled input field: text, date or choice, with required mark and error text.
    private static readonly FuncDataTemplate<object?> FieldTemplate = new((_, _) =>
    {
        var field = new StackPanel
        {
            Spacing = 4,
            Margin = new Thickness(0, 0, 0, 8)
        };

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        field.Children.Add(header);

        var label = new TextBlock();
        header.Children.Add(label);
        label.Bind(TextBlock.TextProperty, new Binding("Prompt"));
        // The colour comes from the "TextPrimary" resource through an observable, so it follows
        // changes to that resource once the label is in the visual tree.
        label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("TextPrimary"));
        label.TextWrapping = TextWrapping.Wrap;

        var requiredMark = new TextBlock();
        header.Children.Add(requiredMark);
        requiredMark.Text = "*";
        requiredMark.Foreground = ErrorBrush;
        requiredMark.Bind(Visual.IsVisibleProperty, new Binding("Required"));

        // All three inputs are always created; the IsText, IsDate and IsChoice flags decide which
        // one is visible.
        var textInput = new TextBox();
        field.Children.Add(textInput);
        textInput.Bind(TextBox.TextProperty, new Binding("Answer"));
        textInput.CornerRadius = new CornerRadius(8);
        textInput.Bind(Visual.IsVisibleProperty, new Binding("IsText"));

        var dateInput = new DatePicker();
        field.Children.Add(dateInput);
        dateInput.Bind(DatePicker.SelectedDateProperty, new Binding("Date"));
        dateInput.Bind(Visual.IsVisibleProperty, new Binding("IsDate"));
        dateInput.HorizontalAlignment = HorizontalAlignment.Left;

        var choiceInput = new ComboBox();
        field.Children.Add(choiceInput);
        choiceInput.Bind(ItemsControl.ItemsSourceProperty, new Binding("ChoiceLabels"));
        // The selection is stored as a position in ChoiceLabels rather than as the label text.
        choiceInput.Bind(ComboBox.SelectedIndexProperty, new Binding("ChoiceIndex"));
        choiceInput.Bind(Visual.IsVisibleProperty, new Binding("IsChoice"));
        choiceInput.HorizontalAlignment = HorizontalAlignment.Stretch;

        var error = new TextBlock();
        field.Children.Add(error);
        error.Bind(TextBlock.TextProperty, new Binding("Error"));
        error.FontSize = 11;
        error.Foreground = ErrorBrush;
        error.TextWrapping = TextWrapping.Wrap;
        // The error line takes space only while HasError is true.
        error.Bind(Visual.IsVisibleProperty, new Binding("HasError"));

        return field;
    });
}
