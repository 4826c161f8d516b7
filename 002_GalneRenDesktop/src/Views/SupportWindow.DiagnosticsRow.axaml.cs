/*
 * Builds a two-column grid row in code: a wrapped, muted label bound to DiagnosticsText and a
 * selectable monospace detail bound to DiagnosticsDetailText, both resolved against the row's data
 * context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace GalneRen.Desktop.Views;

public partial class SupportWindow : Window
{
    private static Control BuildDiagnosticsRow()
    {
        // The label column stays 220 pixels wide and the detail column takes all remaining width.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(220d, GridUnitType.Pixel),
                new ColumnDefinition(1d, GridUnitType.Star)
            },
            Margin = new Thickness(0d, 2d, 0d, 2d)
        };

        var label = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        label.Bind(TextBlock.TextProperty, new Binding("DiagnosticsText"));
        label.Classes.Add("muted");
        grid.Children.Add(label);

        var detail = new SelectableTextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new FontFamily("Menlo,Consolas,monospace"),
            FontSize = 12d
        };
        // Without this the detail would default to column 0 and overlap the label.
        Grid.SetColumn(detail, 1);
        detail.Bind(TextBlock.TextProperty, new Binding("DiagnosticsDetailText"));
        grid.Children.Add(detail);

        return grid;
    }
}
