using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace GalneRen.Desktop.Localization;

/// <summary>
/// Turns a colour (a <see cref="Color"/> or text such as "#4CA1A8") into a solid brush; no colour
/// or unreadable text gives no brush.
/// </summary>
public sealed class BrushColor : IValueConverter
{
    public static readonly BrushColor Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        Color color => new SolidColorBrush(color),
        string text when Color.TryParse(text, out var color) => new SolidColorBrush(color),
        _ => null,
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is ISolidColorBrush brush ? brush.Color : null;
}
