using GalneRen.Desktop.Views;

namespace GalneRen.Desktop.Services;

/// Keeps the single reminder window current when further batches are
/// presented: new items are appended, one reminder window at most is open
/// and an item already shown is not added twice.
public sealed class ReminderPresenter
{
    private Func<bool> showDetails;
    private IReadOnlyList<DesktopReminderItem> _items = [];

    public ReminderPresenter(Func<bool> showDetails)
    {
        this.showDetails = showDetails;
    }

    public ReminderWindow? Window { get; private set; }

    public bool IsOpen => Window is not null;

    public IReadOnlyList<DesktopReminderItem> Items => _items;

    /// Opens the single reminder window for the active items and tracks it for
    /// follow-up batches.
    public ReminderWindow Show(IReadOnlyList<DesktopReminderItem> items)
    {
        // The batch replaces the held items.
        _items = items;
        // showDetails is read on every render, so a changed setting applies at the next Refresh.
        var window = new ReminderWindow(DesktopReminderService.Lines(items, showDetails()));
        window.Closed += (_, _) =>
        {
            // Only the window still tracked may clear Window, so a replaced window closing late
            // does not make IsOpen false while a newer window is open.
            if (ReferenceEquals(Window, window))
                Window = null;
        };
        Window = window;
        window.Show();
        return window;
    }

    /// Collects newly due reminders, marks every shown marker as shown (so the
    /// appearance stays one-shot) and either appends them to the open window or
    /// opens a new one. Returns the newly opened window, or null when no reminder
    /// was due or the reminders were appended to the open window.
    public async Task<ReminderWindow?> PresentDueAsync(
        DesktopReminderService reminders,
        CancellationToken ct = default)
    {
        var active = await reminders.CollectDueAsync(ct);
        if (active.Count == 0)
            return null;

        // Keys are marked before the window is chosen, so items dropped as duplicates in Append
        // are marked too.
        reminders.MarkShown(active.Select(i => i.Key).Distinct());

        if (IsOpen)
        {
            Append(active);
            return null;
        }

        return Show(active);
    }

    /// Appends items to the open reminder window if they are not already shown.
    public void Append(IReadOnlyList<DesktopReminderItem> items)
    {
        // An item counts as already shown only when both Key and Text match; the same key with new
        // text is appended.
        var known = _items.Select(i => (i.Key, i.Text)).ToHashSet();
        // The list is rebuilt rather than mutated, so a list handed out by Items does not change
        // later.
        _items = [.. _items, .. items.Where(i => !known.Contains((i.Key, i.Text)))];
        Refresh();
    }

    /// Reloads the lines of the open window.
    public void Refresh() => Window?.SetLines(DesktopReminderService.Lines(_items, showDetails()));
}
