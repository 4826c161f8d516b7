/*
 * Builds the case detail view's contact rows in code, one grid per contact item, meant to be bound
 * to an object exposing Label and Value. Each row shows the label, the value and two localized
 * buttons whose commands come from the enclosing UserControl's view model, with the row's Value as
 * the parameter. BuildContactRow relies on CreateContactButton for both buttons.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.Localization;
using System;

namespace GalneRen.Desktop.Views
{
    public partial class CaseDetailView : UserControl
    {
        public CaseDetailView()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private static Control BuildContactRow(IServiceProvider serviceProvider)
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("90,*,Auto"),
                Margin = new Thickness(0, 2, 0, 2),
                ColumnSpacing = 8
            };

            var label = new TextBlock
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(label, 0);
            // Bindings resolve against the row's DataContext, so the row shows nothing until it is
            // given an item.
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            // Binding to the resource observable rather than looking it up once lets the colour
            // follow later resource changes.
            label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("TextMuted"));
            grid.Children.Add(label);

            var value = new TextBlock
            {
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(value, 1);
            value.Bind(TextBlock.TextProperty, new Binding("Value"));
            value.Bind(TextBlock.ForegroundProperty, value.GetResourceObservable("TextPrimary"));
            grid.Children.Add(value);

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            Grid.SetColumn(actions, 2);
            // The service provider is passed through so the translation extension can resolve its
            // key.
            actions.Children.Add(CreateContactButton(serviceProvider, "Contact_Email", "EmailContactCommand"));
            actions.Children.Add(CreateContactButton(serviceProvider, "Contact_Copy", "CopyContactCommand"));
            grid.Children.Add(actions);

            return grid;
        }

        private static Button CreateContactButton(IServiceProvider serviceProvider, string textKey, string commandName)
        {
            var button = new Button
            {
                CornerRadius = new CornerRadius(7),
                Padding = new Thickness(9, 4, 9, 4),
                FontSize = 12
            };

            // The extension may hand back a binding, so the text can update live, or a plain
            // value, which is set directly.
            var content = new TrExtension { Key = textKey }.ProvideValue(serviceProvider);
            if (content is IBinding contentBinding)
                button.Bind(ContentControl.ContentProperty, contentBinding);
            else
                button.Content = content;

            // The row's DataContext is the contact item, so the command is looked up on the
            // nearest UserControl ancestor's DataContext instead.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            button.Bind(Button.CommandParameterProperty, new Binding("Value"));

            return button;
        }
    }
}
