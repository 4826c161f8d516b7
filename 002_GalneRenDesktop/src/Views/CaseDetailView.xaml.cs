/*
 * Builds the case detail view and, through static helpers, constructs contact rows in code. Each
 * row is a three-column grid whose label and value text bind to the row's own data context,
 * followed by four action buttons. The buttons reach commands on the data context of the nearest
 * ancestor UserControl and pass the row's Value as the command parameter, so the row's data
 * context only needs Label and Value.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using GalneRen.Client.Core.Models;
using GalneRen.Core.Enums;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views
{
    public partial class CaseDetailView : UserControl
    {
        public CaseDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Columns are 90 pixels for the label, the remaining width for the value, and auto-sized
        /// for the buttons; serviceProvider is only passed on so the translation extension can
        /// resolve the button captions.
        /// </summary>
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
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            // A resource observable is used instead of a one-time lookup so the brush follows
            // resource changes once the control is in a tree.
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
            actions.Children.Add(CreateContactButton(serviceProvider, "Contact_Call", "CallContactCommand"));
            actions.Children.Add(CreateContactButton(serviceProvider, "Contact_Message", "MessageContactCommand"));
            actions.Children.Add(CreateContactButton(serviceProvider, "Contact_WhatsApp", "WhatsAppContactCommand"));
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

            SetContent(button, new TrExtension { Key = textKey }.ProvideValue(serviceProvider));

            // The path skips the row's own data context, which holds the contact item; for example
            // commandName CallContactCommand becomes DataContext.CallContactCommand on the nearest
            // UserControl.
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

        private static void SetContent(Button button, object content)
        {
            // The translation extension may return either a binding or a plain value; a binding
            // must be attached with Bind, while anything else is assigned directly as content.
            if (content is IBinding binding)
            {
                button.Bind(ContentControl.ContentProperty, binding);
            }
            else
            {
                button.Content = content;
            }
        }
    }
}
