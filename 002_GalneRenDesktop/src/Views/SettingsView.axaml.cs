/*
 * Builds a contact card in code. Its title, subtitle and wrapped preview text bind to DisplayName,
 * Subtitle and Preview on the card's inherited DataContext. Its row of four ghost-styled action
 * buttons gets localized labels from TrExtension. Each button's command is looked up on the
 * DataContext of the nearest ItemsControl ancestor, and the card's own data item is passed as the
 * command parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views {
    /// <summary>
    /// SettingsView
    /// </summary>
    public partial class SettingsView : UserControl {
        private static Control BuildContactCard(IServiceProvider? serviceProvider) {
            var card = new Border {
                Margin = new Thickness(0, 4, 0, 4),
                Padding = new Thickness(12, 12, 12, 12),
            };
            card.Classes.Add("card");

            var content = new StackPanel { Spacing = 6 };
            card.Child = content;

            var title = new TextBlock { FontWeight = FontWeight.SemiBold };
            // These bindings name no source, so they resolve against whatever DataContext the card
            // inherits.
            title.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            content.Children.Add(title);

            var subtitle = new TextBlock();
            subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
            subtitle.Classes.Add("muted");
            content.Children.Add(subtitle);

            var details = new TextBlock { TextWrapping = TextWrapping.Wrap };
            details.Bind(TextBlock.TextProperty, new Binding("Preview"));
            content.Children.Add(details);

            var actions = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
            };
            content.Children.Add(actions);

            actions.Children.Add(CreateContactActionButton("ContactCard_Export", "ExportCommand", serviceProvider));
            actions.Children.Add(CreateContactActionButton("ContactShare_Copy", "CopyCommand", serviceProvider));
            actions.Children.Add(CreateContactActionButton("ContactShare_Email", "EmailCommand", serviceProvider));
            actions.Children.Add(CreateContactActionButton("ContactShare_ActionQr", "ShowQrCommand", serviceProvider));

            return card;
        }

        private static Button CreateContactActionButton(string textKey, string commandName, IServiceProvider? serviceProvider) {
            var button = new Button();
            button.Classes.Add("ghost");

            // ProvideValue may return a binding or a plain value, so both are handled: a binding
            // keeps the label live, and anything else is set once.
            object label = new TrExtension { Key = textKey }.ProvideValue(serviceProvider!);
            if (label is IBinding labelBinding) {
                button.Bind(ContentControl.ContentProperty, labelBinding);
            } else {
                button.Content = label;
            }

            // The path is built from the command name, for example "ExportCommand" becomes
            // "DataContext.ExportCommand", so one command on the list's context serves every card.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName) {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) {
                    AncestorType = typeof(ItemsControl),
                },
            });
            // A pathless binding passes the button's own DataContext, the item shown, so the
            // command knows which contact to act on.
            button.Bind(Button.CommandParameterProperty, new Binding());

            return button;
        }
    }
}
