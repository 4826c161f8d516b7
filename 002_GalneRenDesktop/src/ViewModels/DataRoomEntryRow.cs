using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Server.Contracts;
using System.Globalization;

namespace GalneRen.Desktop.ViewModels;

public sealed record DataRoomSourceRow(DataRoomSourceDto Source)
{
    public string Name => Source.Name;
}

/// <summary>
/// Row model for the Data Room entry list. Folders and files share this shape so one ListBox can bind
/// both. Display text is computed here; the "offline" state is mutable because download/remove flips it
/// without refetching the listing.
/// </summary>
public sealed partial class DataRoomEntryRow : ObservableObject
{
    private readonly bool _allowOffline;

    /// <summary>
    /// Changing this raises change notifications for both button states, so the buttons update
    /// after a download or removal.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSaveOffline), nameof(CanRemoveOffline))]
    private bool _isSavedOffline;

    public DataRoomEntryRow(DataRoomEntryDto entry, bool allowOffline, bool savedOffline)
    {
        _allowOffline = allowOffline;
        Entry = entry;
        _isSavedOffline = savedOffline;
    }

    public DataRoomEntryDto Entry { get; }

    public string Name => Entry.Name;

    public bool IsFolder => Entry.IsFolder;

    /// <summary>
    /// Folders and files without a size show an empty size cell.
    /// </summary>
    public string SizeText => !Entry.IsFolder && Entry.Size is { } size ? DataRoomFormat.Size(size) : string.Empty;

    public string ModifiedText => Entry.ModifiedAt is { } modified
        ? modified.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)
        : string.Empty;

    /// <summary>
    /// Saving is offered only when offline use is allowed, the row is a file and no copy is saved
    /// yet.
    /// </summary>
    public bool CanSaveOffline => _allowOffline && !IsFolder && !IsSavedOffline;

    /// <summary>
    /// Removal ignores the allow flag, so an existing copy can still be removed when saving is not
    /// allowed.
    /// </summary>
    public bool CanRemoveOffline => !IsFolder && IsSavedOffline;
}

/// <summary>One breadcrumb segment; <see cref="Path"/> is the server-relative folder path.</summary>
public sealed record DataRoomCrumb(string Name, string Path);

public static class DataRoomFormat
{
    public static string Size(long bytes)
    {
        if (bytes >= 1024 * 1024)
        {
            // Sizes of 1 MB or more show in MB with at most one decimal, so 1,572,864 bytes reads
            // "1.5 MB" and exactly 1,048,576 reads "1 MB".
            return string.Format(CultureInfo.CurrentCulture, "{0:0.#} MB", bytes / (1024.0 * 1024));
        }

        if (bytes >= 1024)
        {
            // Between 1 KB and 1 MB the value is shown in KB, so 1,536 bytes reads "1.5 KB"; the
            // decimal separator follows the current culture.
            return string.Format(CultureInfo.CurrentCulture, "{0:0.#} KB", bytes / 1024.0);
        }

        return string.Format(CultureInfo.CurrentCulture, "{0} B", bytes);
    }
}
