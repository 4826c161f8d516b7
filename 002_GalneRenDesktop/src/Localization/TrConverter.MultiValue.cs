/*
 * Returns the second of the multi-bound values, or null when fewer than two are supplied; earlier
 * values are ignored.
 */
using Avalonia.Data.Converters;
using System.Globalization;

namespace GalneRen.Desktop.Localization;

public class TrConverter : IMultiValueConverter
{
    public static readonly TrConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        => values.Count > 1 ? values[1] : null;
}
