/*
 * Builds, in code, one editor row for an email entry: a kind picker, an address field, a
 * primary-choice radio button and a remove button in a four-column grid. The picker, field and
 * radio button bind to the row's data context (KindOptions, KindIndex, Address, IsPrimary). Both
 * buttons bind to commands on the enclosing window's data context through WindowCommand and pass
 * the row's data as their parameter. Translate resolves localized text, and ApplyValue binds or
 * sets it.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public partial class PersonEditorWindow : Window
{
    private static Control BuildEmailRow(IServiceProvider serviceProvider)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("120,*,Auto,Auto"),
            Margin = new Thickness(0, 0, 0, 6),
            ColumnSpacing = 6
        };

        var kindBox = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(kindBox, 0);
        kindBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("KindOptions"));
        kindBox.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("KindIndex"));
        grid.Children.Add(kindBox);

        var addressBox = new TextBox
        {
            CornerRadius = new CornerRadius(8)
        };
        Grid.SetColumn(addressBox, 1);
        addressBox.Bind(TextBox.TextProperty, new Binding("Address"));
        ApplyValue(addressBox, TextBox.WatermarkProperty, Translate("PersonEditor_EmailAddress", serviceProvider));
        grid.Children.Add(addressBox);

        var primaryButton = new RadioButton
        {
            GroupName = "PrimaryEmail",
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(primaryButton, 2);
        ApplyValue(primaryButton, ContentControl.ContentProperty, Translate("PersonEditor_Primary", serviceProvider));
        primaryButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsPrimary", BindingMode.TwoWay));
        primaryButton.Bind(TemplatedControl.ForegroundProperty, primaryButton.GetResourceObservable("TextPrimary"));
        primaryButton.Bind(Button.CommandProperty, WindowCommand("SetPrimaryEmailCommand"));
        // An empty binding passes the row's whole data context, so the command knows which email
        // entry to act on.
        primaryButton.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(primaryButton);

        var removeButton = new Button
        {
            Content = "✕",
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(9, 5, 9, 5)
        };
        Grid.SetColumn(removeButton, 3);
        ApplyValue(removeButton, AutomationProperties.NameProperty, Translate("A11y_Remove", serviceProvider));
        removeButton.Bind(Button.CommandProperty, WindowCommand("RemoveEmailCommand"));
        removeButton.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(removeButton);

        return grid;
    }

    private static object Translate(string key, IServiceProvider serviceProvider)
    {
        var extension = new TrExtension();
        extension.Key = key;
        return extension.ProvideValue(serviceProvider);
    }

    private static Binding WindowCommand(string commandName)
    {
        // Climbing to the nearest Window skips the row's own data context; for example,
        // "RemoveEmailCommand" resolves to DataContext.RemoveEmailCommand on that window.
        return new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Window)
            }
        };
    }

    private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object value)
    {
        // A binding result is bound so the target follows its updates; any other value is set
        // once.
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
