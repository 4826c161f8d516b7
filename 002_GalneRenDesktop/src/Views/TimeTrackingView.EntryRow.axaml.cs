/*
 * Builds one row of the time entry list in code as a bordered eight-column grid. Every cell binds
 * by property name and without an explicit source, so values come from whatever DataContext the
 * row inherits. The separator brush and the muted category colour are dynamic resource lookups, so
 * they update when those resources change. Because the method is static and builds everything
 * anew, each call returns an independent control tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace GalneRen.Desktop.Views;

public partial class TimeTrackingView : UserControl
{
    /// <summary>
    /// Baut eine Zeile der Zeitbuchungsliste mit Datum, Bezeichnung, Von, Bis,
    /// Dauer, Klient, Projekt und Sperrsymbol.
    /// </summary>
    private static Control BuildEntryRow()
    {
        // The 1-pixel bottom-only border draws the line between rows. Only the title column is
        // star-sized and takes the leftover width. The fixed columns add up to
        // 88+52+52+64+120+120+28 = 524 px, and the seven gaps add 7×8 = 56 px. With 28 px of
        // horizontal padding, the row needs 608 px before the title gets any width. Below that,
        // the title column shrinks toward zero. The title wraps, the category line collapses when
        // HasCategory is false, and the last column's glyph shows only while IsActorLocked is
        // true.
        var container = new Border
        {
            Padding = new Thickness(14, 8, 14, 8),
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("Hairline"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(88, GridUnitType.Pixel),   // Datum
                    new ColumnDefinition(1, GridUnitType.Star),     // Bezeichnung
                    new ColumnDefinition(52, GridUnitType.Pixel),   // Von
                    new ColumnDefinition(52, GridUnitType.Pixel),   // Bis
                    new ColumnDefinition(64, GridUnitType.Pixel),   // Dauer
                    new ColumnDefinition(120, GridUnitType.Pixel),  // Klient
                    new ColumnDefinition(120, GridUnitType.Pixel),  // Projekt
                    new ColumnDefinition(28, GridUnitType.Pixel),   // Sperren
                },
                ColumnSpacing = 8,
                Children =
                {
                    new TextBlock { [Grid.ColumnProperty] = 0, Classes = { "cell" }, [!TextBlock.TextProperty] = new Binding("DateText") },
                    new StackPanel { [Grid.ColumnProperty] = 1, Spacing = 1, VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new TextBlock { Classes = { "cell" }, [!TextBlock.TextProperty] = new Binding("Title"), TextWrapping = TextWrapping.Wrap },
                            new TextBlock { Classes = { "cell" }, FontSize = 11,
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextMuted"),
                                [!TextBlock.TextProperty] = new Binding("Category"),
                                [!Visual.IsVisibleProperty] = new Binding("HasCategory")
                            }
                        }
                    },
                    new TextBlock { [Grid.ColumnProperty] = 2, Classes = { "cell" }, [!TextBlock.TextProperty] = new Binding("StartText") },
                    new TextBlock { [Grid.ColumnProperty] = 3, Classes = { "cell" }, [!TextBlock.TextProperty] = new Binding("EndText") },
                    new TextBlock { [Grid.ColumnProperty] = 4, Classes = { "cell" }, FontWeight = FontWeight.SemiBold, TextAlignment = TextAlignment.Right, [!TextBlock.TextProperty] = new Binding("DurationText") },
                    new TextBlock { [Grid.ColumnProperty] = 5, Classes = { "cell" }, FontSize = 12, [!TextBlock.TextProperty] = new Binding("ClientName") },
                    new TextBlock { [Grid.ColumnProperty] = 6, Classes = { "cell" }, FontSize = 12, [!TextBlock.TextProperty] = new Binding("ProjectName") },
                    new TextBlock { [Grid.ColumnProperty] = 7, Text = "\uD83D\uDD12", FontSize = 12,
                        VerticalAlignment = VerticalAlignment.Center,
                        [!Visual.IsVisibleProperty] = new Binding("IsActorLocked") }
                }
            }
        };
        // The method returns the Border typed as Control, so a caller sees only the base control
        // type. It gets a new tree on each call, and no instance is reused.
        return container;
    }
}
