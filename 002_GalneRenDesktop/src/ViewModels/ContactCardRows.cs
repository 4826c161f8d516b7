using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Sharing;

namespace GalneRen.Desktop.ViewModels;

/// <summary>A colleague's card offered for sharing, here for a substitution period.</summary>
public sealed record ContactShareRow(string DisplayName, string Subtitle, string Detail,
    StaffContactCard Card, StaffSubstitution? Substitution)
{
    /// <summary>What the shared message says about the card (substitute, own, colleague).</summary>
    public ContactShareContext Context => ContactShareRules.ContextFor(Card, Substitution);
}

/// <summary>The QR code of a card, shown in the QR window.</summary>
public sealed record ContactQrPreview(string DisplayName, string Subtitle, Bitmap QrImage)
{
    public bool HasSubtitle => !string.IsNullOrWhiteSpace(Subtitle);
}

/// <summary>One weekday of the card's availability: on/off and up to two time windows (HH:mm).</summary>
public sealed partial class ContactAvailabilityRow(DayOfWeek day, string dayName) : ObservableObject
{
    public DayOfWeek Day { get; } = day;
    public string DayName { get; } = dayName;

    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private string _from1 = "";
    [ObservableProperty] private string _to1 = "";
    [ObservableProperty] private string _from2 = "";
    [ObservableProperty] private string _to2 = "";

    public static string Format(TimeOnly time) => time.ToString("HH:mm");

    /// <summary>Reads "9:00", "09:00" or "9"; null for blank or unreadable text.</summary>
    public static TimeOnly? Parse(string? text)
    {
        var value = text?.Trim();
        if (string.IsNullOrEmpty(value)) return null;
        if (int.TryParse(value, out var hour) && hour is >= 0 and < 24) return new TimeOnly(hour, 0);
        return TimeOnly.TryParseExact(value, new[] { "H:mm", "HH:mm", "H.mm", "HH.mm" },
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var time)
            ? time : null;
    }
}
