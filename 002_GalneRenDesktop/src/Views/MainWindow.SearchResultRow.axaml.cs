/*
 * Builds in code the visual tree for one search result row: a grid with a coloured badge holding
 * the kind label on the left and a title and subtitle stacked on the right. Every value comes from
 * a binding against the inherited data context, so one tree serves any item that exposes
 * KindLabel, TagForeground, TagBackground, Display and Subtitle.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
namespace GalneRen.Desktop.Views
{
    public partial class MainWindow : Window
    {
        private partial class RowTemplates
        {
            /// <summary>
            /// Each call returns a new, independent tree with no data context of its own; the
            /// bindings resolve only once the host gives the row an item.
            /// </summary>
            public static object BuildSearchResultRow(IServiceProvider serviceProvider)
            {
                // The Auto column sizes to the badge and the star column takes the remaining
                // width, so long text is trimmed instead of widening the row.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(1, GridUnitType.Star)
                    }
                };

                var kindLabel = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("KindLabel"),
                    FontSize = 11,
                    FontWeight = FontWeight.Medium,
                    [!TextBlock.ForegroundProperty] = new Binding("TagForeground"),
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                // MinWidth 64 keeps badges with short labels the same width so the text column
                // lines up, and the right margin of 13 separates the badge from that text.
                var badge = new Border
                {
                    [!Border.BackgroundProperty] = new Binding("TagBackground"),
                    CornerRadius = new CornerRadius(6, 6, 6, 6),
                    Padding = new Thickness(8, 3, 8, 3),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 13, 0),
                    MinWidth = 64,
                    Child = kindLabel
                };
                Grid.SetColumn(badge, 0);
                grid.Children.Add(badge);

                var details = new StackPanel
                {
                    Spacing = 1,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(details, 1);
                grid.Children.Add(details);

                // The brush is a dynamic resource, so the text colour follows any runtime change
                // to the TextPrimary resource.
                details.Children.Add(new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Display"),
                    FontWeight = FontWeight.SemiBold,
                    FontSize = 14,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimary"),
                    TextTrimming = TextTrimming.CharacterEllipsis
                });

                // The row hides this line when Subtitle is null or empty, so the centred title
                // does not sit above a blank line.
                details.Children.Add(new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Subtitle"),
                    FontSize = 12,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextMuted"),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    [!Visual.IsVisibleProperty] = new Binding("Subtitle") { Converter = StringConverters.IsNotNullOrEmpty }
                });

                return grid;
            }
        }
    }
}
