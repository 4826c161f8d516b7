using GalneRen.Desktop.Localization;
using GalneRen.Sync.Client;
using System.Globalization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Display wrapper for the offline manager list. The localized detail line is composed here
/// rather than in <see cref="DataRoomOfflineItem"/>.</summary>
public sealed record DataRoomOfflineRow(DataRoomOfflineItem Item)
{
    public string Name => Item.Name;

    /// <summary>
    /// The localized template receives the source name as the first placeholder and the local save
    /// time as the second.
    /// </summary>
    public string Detail => string.Format(
        CultureInfo.CurrentCulture,
        Localizer.T("DataRoom_OfflineFrom"),
        Item.SourceName,
        Item.SavedAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture));
}
