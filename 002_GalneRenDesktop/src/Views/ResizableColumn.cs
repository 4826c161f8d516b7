using System;
using Avalonia.Controls;
using Avalonia.Input;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Collapses (and makes drag-resizable) the first column of a two-column
/// <see cref="Grid"/>. The companion <see cref="GridSplitter"/> serves as the
/// divider between the two columns.
/// </summary>
public sealed class ResizableColumn
{
    private readonly ColumnDefinition _column;
    private readonly GridSplitter _splitter;
    private readonly string _key;
    private readonly GridLength _defaultWidth;
    private readonly double _minWidth;

    private ResizableColumn(Grid grid, GridSplitter splitter, string key)
    {
        _column = grid.ColumnDefinitions[0];
        _splitter = splitter;
        _key = key;
        _defaultWidth = _column.Width;
        _minWidth = _column.MinWidth;
        // The width read from the XAML is captured first so it serves as both the fallback and the
        // double-tap reset value.
        _column.Width = StoredWidth();
        splitter.DragCompleted += OnResized;
        splitter.DoubleTapped += (_, _) =>
        {
            _column.Width = _defaultWidth;
            // DoubleTapped resets the column width and also overwrites the stored value.
            DesktopLayoutState.SetWidth(_key, _defaultWidth.Value);
        };
    }

    public static ResizableColumn Attach(Grid grid, GridSplitter splitter, string key)
        => new(grid, splitter, key);

    /// <summary>
    /// Hide the column (width 0) and its splitter, or bring both back. Does not
    /// change the stored width.
    /// </summary>
    public void SetCollapsed(bool collapsed)
    {
        _splitter.IsVisible = !collapsed;
        if (collapsed)
        {
            // MinWidth must drop to zero before the width does, or the grid would keep the column
            // at its minimum.
            _column.MinWidth = 0;
            _column.Width = new GridLength(0);
        }
        else
        {
            _column.MinWidth = _minWidth;
            _column.Width = StoredWidth();
        }
    }

    private GridLength StoredWidth()
    {
        var stored = DesktopLayoutState.GetWidth(_key);
        if (stored is null) return _defaultWidth;
        // Stored widths are clamped to the current min and max, so a saved value outside that
        // range never applies.
        return new GridLength(Math.Clamp(stored.Value, _minWidth, _column.MaxWidth));
    }

    private void OnResized(object? sender, VectorEventArgs e)
    {
        // The actual rendered width is saved only once a drag finishes, not during it.
        DesktopLayoutState.SetWidth(_key, _column.ActualWidth);
    }
}
