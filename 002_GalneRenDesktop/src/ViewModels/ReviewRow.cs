using Avalonia.Media;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Presentation row for the therapy-guide review list.
/// </summary>
public sealed record ReviewRow(
    Guid Id,
    string Date,
    string Title,
    string Meta,
    string? Summary,
    string StatusColor,
    bool IsEditable)
{
    public bool HasSummary => !string.IsNullOrWhiteSpace(Summary);
    /// <summary>
    /// Parses StatusColor on every read, and throws if the value cannot be parsed.
    /// </summary>
    public IBrush StatusBrush => new SolidColorBrush(Avalonia.Media.Color.Parse(StatusColor));
}
