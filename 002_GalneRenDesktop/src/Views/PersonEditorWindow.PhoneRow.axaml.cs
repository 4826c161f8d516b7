/*
 * Builds one phone-list row in code as a four-column grid whose controls bind to the row item's
 * properties and get localized text through TrExtension bindings. The primary and remove buttons
 * find their commands on the enclosing window's DataContext and pass the row item itself as the
 * command parameter.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public partial class PersonEditorWindow : Window
{
    // One row of the phone list: kind, number, primary choice and a remove button.
    private static Control BuildPhoneRow()
    {
        // The kind picker gets a fixed 120 pixels, the number fills the rest, and the two buttons
        // size to their content.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("120,*,Auto,Auto"),
            Margin = new Thickness(0, 0, 0, 6),
            ColumnSpacing = 6
        };

        var kind = new ComboBox();
        row.Children.Add(kind);
        Grid.SetColumn(kind, 0);
        kind.Bind(ItemsControl.ItemsSourceProperty, new Binding("LabelOptions"));
        kind.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("LabelIndex"));
        kind.HorizontalAlignment = HorizontalAlignment.Stretch;

        var number = new TextBox();
        row.Children.Add(number);
        Grid.SetColumn(number, 1);
        number.Bind(TextBox.TextProperty, new Binding("Number"));
        BindText(number, TextBox.WatermarkProperty, "PersonEditor_Number");
        number.CornerRadius = new CornerRadius(8);

        var primary = new RadioButton();
        row.Children.Add(primary);
        Grid.SetColumn(primary, 2);
        // A shared group name makes checking one row's button uncheck the buttons of the other
        // rows in the same scope.
        primary.GroupName = "PrimaryPhone";
        BindText(primary, ContentControl.ContentProperty, "PersonEditor_Primary");
        // One-way binding: clicking checks the button without writing IsPrimary back, and the
        // check follows IsPrimary only when that value changes.
        primary.Bind(ToggleButton.IsCheckedProperty, new Binding("IsPrimary") { Mode = BindingMode.OneWay });
        primary.VerticalAlignment = VerticalAlignment.Center;
        primary.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TextPrimary"));
        primary.Bind(Button.CommandProperty, WindowCommand("MakePhonePrimaryCommand"));
        primary.Bind(Button.CommandParameterProperty, new Binding());

        var remove = new Button();
        row.Children.Add(remove);
        Grid.SetColumn(remove, 3);
        remove.Content = "✕";
        // The button shows only a glyph, so this localized automation name gives screen readers a
        // label for it.
        BindText(remove, AutomationProperties.NameProperty, "A11y_Remove");
        remove.CornerRadius = new CornerRadius(8);
        remove.Padding = new Thickness(9, 5, 9, 5);
        remove.Bind(Button.CommandProperty, WindowCommand("RemovePhoneCommand"));
        remove.Bind(Button.CommandParameterProperty, new Binding());

        return row;
    }

    // Commands live on the dialog's view model, not on the row item.
    private static Binding WindowCommand(string name) => new("DataContext." + name)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
    };

    /// <summary>
    /// Creates the markup extension in code and passes no service provider, which works because
    /// ProvideValue never reads it. If the result is not an IBinding, nothing is bound.
    /// </summary>
    private static void BindText(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        if (new TrExtension { Key = key }.ProvideValue(null!) is IBinding binding)
            target.Bind(property, binding);
    }
}
