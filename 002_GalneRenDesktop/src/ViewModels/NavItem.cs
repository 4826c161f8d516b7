using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// One sidebar entry of the shell: the section key it opens, its localized title, its line icon
/// and the attention badge (overdue planning items, open signatures) shown beside it.
/// </summary>
public sealed partial class NavItem : ObservableObject
{
    /// <summary>Line icons on the 24 × 24 grid of <see cref="Controls.StrokeIcon"/>, one per section key.</summary>
    private static readonly Dictionary<string, string> IconPaths = new()
    {
        ["today"] = "M12 3v2M12 19v2M3 12h2M19 12h2M12 8a4 4 0 1 0 0 8a4 4 0 1 0 0-8",
        ["cases"] = "M3 7h7l2 2h9v10H3zM3 7V5h7",
        ["planning"] = "M4 6h16v14H4zM4 10h16M8 3v4M16 3v4",
        ["timetracking"] = "M12 3a9 9 0 1 0 0 18a9 9 0 1 0 0-18M12 7v5l3 3",
        ["templates"] = "M6 3h9l4 4v14H6zM9 11h7M9 15h7",
        ["practice"] = "M4 20V10M10 20V4M16 20v-7M22 20H2",
        ["ai"] = "M12 3l2 5l5 2l-5 2l-2 5l-2-5l-5-2l5-2z",
    };

    private readonly string _titleKey;

    public NavItem(string key, string titleKey)
    {
        Key = key;
        _titleKey = titleKey;
        // The title follows a language switch.
        Localizer.Instance.PropertyChanged += (_, _) => OnPropertyChanged(nameof(Title));
    }

    public string Key { get; }

    public string Title => Localizer.T(_titleKey);

    /// <summary>The icon of this section; a key without its own icon gets none.</summary>
    public Geometry? KeyMissingIconData =>
        IconPaths.TryGetValue(Key, out var path) ? StreamGeometry.Parse(path) : null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOpenTaskBadge), nameof(OpenTaskCount))]
    private int _badge;

    public bool ShowOpenTaskBadge => Badge > 0;

    public int OpenTaskCount => Badge;
}
