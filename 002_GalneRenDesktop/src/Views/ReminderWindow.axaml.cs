using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Small non-modal, always-on-top window that announces reminders.
/// Chrome-less and deliberately not activating, so it never steals focus from
/// what the user is doing; it sits at the top-right of the working area until
/// acknowledged.
/// </summary>
public partial class ReminderWindow : Window
{
    public ReminderWindow()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public ReminderWindow(IReadOnlyList<string> lines) : this()
    {
        // The parameterless constructor loads the XAML first, so the named controls exist by the
        // time they are looked up here.
        this.FindControl<ItemsControl>("ItemsList")!.ItemsSource = lines;
        this.FindControl<Button>("DismissButton")!.Click += (_, _) => Close();
        this.FindControl<Button>("OpenButton")!.Click += (_, _) =>
        {
            // Closing before raising OpenRequested means a handler that shows the main window
            // finds this popup already gone.
            Close();
            OpenRequested?.Invoke();
        };
        // Placement waits for Opened because Bounds has no measured size before the window is
        // shown, and SizeToContent sets the height.
        Opened += (_, _) => PlaceTopRight();
    }

    public event Action? OpenRequested;

    /// <summary>
    /// Yields an empty list when the items source is unset or is not a string list.
    /// </summary>
    public IReadOnlyList<string> Lines =>
        this.FindControl<ItemsControl>("ItemsList")!.ItemsSource as IReadOnlyList<string> ?? Array.Empty<string>();

    public void SetLines(IReadOnlyList<string> lines)
    {
        this.FindControl<ItemsControl>("ItemsList")!.ItemsSource = lines;
    }

    private void PlaceTopRight()
    {
        // Scaling converts logical size to physical pixels, e.g. width 424 at scale 1.5 gives 636
        // px, with the 16 px margin becoming 24.
        var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        if (screen is null) return;

        var area = screen.WorkingArea;
        const int margin = 16; // logical px, scaled below
        var scale = screen.Scaling;
        var width = (int)Math.Ceiling(Bounds.Width * scale);
        Position = new PixelPoint(
            area.Right - width - (int)(margin * scale),
            area.Y + (int)(margin * scale));
    }
}
