using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.Views
{
    public partial class CaseImportWindow : Window
    {
        private partial class RowTemplates
        {
            /// <summary>
            /// Builds a new row Border on each call. The service provider is used only to resolve
            /// translations. The row stacks a header grid, a details grid and two hint lines.
            /// </summary>
            public static object BuildPersonRow(IServiceProvider serviceProvider)
            {
                // First line: include flag, raw text and the AI badge.
                var includeCheckBox = new CheckBox
                {
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The column numbers here and below must match the "Auto,*,Auto" definitions of
                // headerGrid.
                Grid.SetColumn(includeCheckBox, 0);
                includeCheckBox.Bind(ToggleButton.IsCheckedProperty, new Binding("Include"));
                ApplyTranslation(includeCheckBox, ToolTip.TipProperty, "Import_Include", serviceProvider);
                // The same key feeds both the tooltip and the automation name, so screen readers
                // get the same text that sighted users see.
                ApplyTranslation(includeCheckBox, AutomationProperties.NameProperty, "Import_Include", serviceProvider);

                var displayNameBox = new TextBox
                {
                    CornerRadius = new CornerRadius(8)
                };
                Grid.SetColumn(displayNameBox, 1);
                displayNameBox.Bind(TextBox.TextProperty, new Binding("DisplayName"));
                // Only the name box is tied to Include. The checkbox itself stays enabled, so an
                // excluded row can be included again.
                displayNameBox.Bind(InputElement.IsEnabledProperty, new Binding("Include"));

                var aiBadgeText = new TextBlock
                {
                    FontSize = 10,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(0xFF0A363Au)
                };
                ApplyTranslation(aiBadgeText, TextBlock.TextProperty, "Import_FromAi", serviceProvider);

                var aiBadge = new Border
                {
                    Background = new ImmutableSolidColorBrush(0xFFD8B46Au),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = aiBadgeText
                };
                Grid.SetColumn(aiBadge, 2);
                // The badge sits in an Auto column, so hiding it gives its width back to the name
                // box.
                aiBadge.Bind(Visual.IsVisibleProperty, new Binding("IsFromAi"));

                var headerGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
                };
                headerGrid.Children.Add(includeCheckBox);
                headerGrid.Children.Add(displayNameBox);
                headerGrid.Children.Add(aiBadge);

                // Second line: role, child and optional birth date.
                var roleComboBox = new ComboBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                Grid.SetColumn(roleComboBox, 0);
                roleComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("RoleOptions"));
                // RoleIndex must be a valid index into RoleOptions, or -1 for no selection.
                roleComboBox.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("RoleIndex"));

                var lineageComboBox = new ComboBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                Grid.SetColumn(lineageComboBox, 1);
                lineageComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("LineageOptions"));
                lineageComboBox.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("LineageIndex"));
                // Hiding the lineage box leaves its star column sized, so a blank gap stays
                // between role and birth date.
                lineageComboBox.Bind(Visual.IsVisibleProperty, new Binding("ShowLineage"));

                var useBirthDateCheckBox = new CheckBox();
                ApplyTranslation(useBirthDateCheckBox, ContentControl.ContentProperty, "PersonEditor_BirthDate", serviceProvider);
                // The checkbox and the picker both bind HasBirthDate. Unticking hides the picker
                // but does nothing here to clear BirthDate.
                useBirthDateCheckBox.Bind(ToggleButton.IsCheckedProperty, new Binding("HasBirthDate"));
                useBirthDateCheckBox.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TextPrimary"));

                var birthDatePicker = new DatePicker();
                birthDatePicker.Bind(DatePicker.SelectedDateProperty, new Binding("BirthDate"));
                birthDatePicker.Bind(Visual.IsVisibleProperty, new Binding("HasBirthDate"));

                var birthDatePanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6
                };
                // The Auto column sizes to the panel, so showing the picker widens it and narrows
                // the two star columns.
                Grid.SetColumn(birthDatePanel, 2);
                birthDatePanel.Children.Add(useBirthDateCheckBox);
                birthDatePanel.Children.Add(birthDatePicker);

                var detailsGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*,Auto"),
                    ColumnSpacing = 8
                };
                // Disabling the grid also disables role, lineage and birth-date input while
                // Include is false.
                detailsGrid.Bind(InputElement.IsEnabledProperty, new Binding("Include"));
                detailsGrid.Children.Add(roleComboBox);
                detailsGrid.Children.Add(lineageComboBox);
                detailsGrid.Children.Add(birthDatePanel);

                // Hint lines.
                var addressHint = CreateHintText("AddressText", "HasAddress");
                // Each hint shows only while its own flag is true, independent of whether its text
                // is empty.
                var detailsHint = CreateHintText("Details", "HasDetails");

                var rowPanel = new StackPanel
                {
                    Spacing = 6
                };
                rowPanel.Children.Add(headerGrid);
                rowPanel.Children.Add(detailsGrid);
                rowPanel.Children.Add(addressHint);
                rowPanel.Children.Add(detailsHint);

                var row = new Border
                {
                    Margin = new Thickness(0, 0, 0, 8),
                    Child = rowPanel
                };
                // The "row" class is the hook for styles that target these borders.
                row.Classes.Add("row");
                return row;
            }

            /// <summary>
            /// Muted text that wraps. Its foreground follows the TextMuted resource, so it tracks
            /// theme changes.
            /// </summary>
            private static TextBlock CreateHintText(string textPath, string visibilityPath)
            {
                var hint = new TextBlock
                {
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap
                };
                hint.Bind(TextBlock.TextProperty, new Binding(textPath));
                hint.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
                hint.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
                return hint;
            }

            /// <summary>
            /// TrExtension may yield a binding, which keeps the text live, or a plain value, which
            /// is set once and never updates.
            /// </summary>
            private static void ApplyTranslation(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
            {
                // A new extension instance is created on every call, and nothing is cached between
                // rows.
                var translation = new TrExtension { Key = key }.ProvideValue(serviceProvider);
                if (translation is IBinding binding)
                    target.Bind(property, binding);
                else
                    target.SetValue(property, translation);
            }
        }
    }
}
