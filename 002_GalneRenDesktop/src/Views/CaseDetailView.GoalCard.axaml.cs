/*
 * Builds, in code, the visual tree for one goal card: a bordered panel with a status dot and
 * title, edit and delete buttons, a status badge with a range, optional achieved and description
 * texts, and two optional labeled rows. Texts and visibility are bound by path to whatever object
 * becomes the card's data context, and most colors come from dynamic resources rather than fixed
 * brushes. BuildGoalCard delegates the buttons to CreateActionButton and the labeled rows to
 * CreateLabeledRow. Both helpers pass localized strings through SetTranslated, using the service
 * provider handed to BuildGoalCard.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    private partial class RowTemplates
    {
        /// <summary>
        /// The service provider is only used to evaluate TrExtension for the button captions and
        /// row labels.
        /// </summary>
        public static object BuildGoalCard(IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                Margin = new Thickness(0, 0, 0, 8),
                Padding = new Thickness(12, 12, 12, 12)
            };
            card.Classes.Add("card");

            var content = new StackPanel { Spacing = 6 };
            card.Child = content;

            // The Auto column sizes to the 10-pixel dot and the star column gives the title all
            // remaining width, so a long title wraps instead of pushing the dot aside.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                ColumnSpacing = 8
            };
            content.Children.Add(header);

            var colorDot = new Border
            {
                Width = 10,
                Height = 10,
                CornerRadius = new CornerRadius(5),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(colorDot, 0);
            colorDot.Bind(Border.BackgroundProperty, new Binding("StatusBrush"));
            header.Children.Add(colorDot);

            var title = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(title, 1);
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            // A dynamic resource reference, unlike a fixed brush, updates the foreground whenever
            // the TextPrimary resource changes.
            title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimary"));
            header.Children.Add(title);

            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            actions.Children.Add(CreateActionButton("Common_Edit", "EditGoalCommand", serviceProvider));
            actions.Children.Add(CreateActionButton("Common_Delete", "DeleteGoalCommand", serviceProvider));
            content.Children.Add(actions);

            var statusRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            content.Children.Add(statusRow);

            var statusBadge = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(7, 1, 7, 1)
            };
            statusBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceAlt"));
            var statusText = new TextBlock { FontSize = 11 };
            statusText.Bind(TextBlock.TextProperty, new Binding("Status"));
            statusText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
            statusBadge.Child = statusText;
            statusRow.Children.Add(statusBadge);

            var range = new TextBlock { FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
            range.Bind(TextBlock.TextProperty, new Binding("Range"));
            range.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
            statusRow.Children.Add(range);

            // This brush is a fixed ARGB literal, so unlike the other texts it does not change
            // with resource lookups.
            var achieved = new TextBlock
            {
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(0xFF3BA55D)
            };
            achieved.Bind(TextBlock.TextProperty, new Binding("Achieved"));
            // Hidden whenever HasAchieved is false, so an empty achieved line takes no space.
            achieved.Bind(Visual.IsVisibleProperty, new Binding("HasAchieved"));
            content.Children.Add(achieved);

            var notes = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            notes.Bind(TextBlock.TextProperty, new Binding("Description"));
            notes.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimary"));
            notes.Bind(Visual.IsVisibleProperty, new Binding("HasDescription"));
            content.Children.Add(notes);

            // Each row carries its own visibility flag path, so the predecessor and review rows
            // appear independently.
            content.Children.Add(CreateLabeledRow("HasPredecessor", "Goals_Predecessor", "Predecessor", serviceProvider));
            content.Children.Add(CreateLabeledRow("HasReview", "Goals_Review", "Review", serviceProvider));

            return card;
        }

        private static Button CreateActionButton(string textKey, string commandName, IServiceProvider serviceProvider)
        {
            var button = new Button
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 5, 12, 5),
                FontSize = 12
            };
            SetTranslated(button, ContentControl.ContentProperty, textKey, serviceProvider);
            // The card's data context is the goal item, so the command is read from the
            // DataContext of the nearest UserControl ancestor instead; commandName is appended to
            // form that path.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });
            // A Binding with no path yields the button's own data context, so the command receives
            // the goal item the card shows.
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        /// <summary>
        /// The visibility binding sits on the whole row, so the label and the value are shown or
        /// hidden together.
        /// </summary>
        private static StackPanel CreateLabeledRow(string visibilityPath, string labelKey, string valuePath, IServiceProvider serviceProvider)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            row.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));

            var label = new TextBlock { FontSize = 11 };
            SetTranslated(label, TextBlock.TextProperty, labelKey, serviceProvider);
            label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
            row.Children.Add(label);

            var value = new TextBlock { FontSize = 11, FontWeight = FontWeight.SemiBold };
            value.Bind(TextBlock.TextProperty, new Binding(valuePath));
            value.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
            row.Children.Add(value);

            return row;
        }

        /// <summary>
        /// TrExtension may produce either a binding or a finished value; a binding is attached so
        /// the property keeps following its source, and anything else is assigned once.
        /// </summary>
        private static void SetTranslated(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
        {
            object value = new TrExtension { Key = key }.ProvideValue(serviceProvider);
            if (value is IBinding binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value);
        }
    }
}
