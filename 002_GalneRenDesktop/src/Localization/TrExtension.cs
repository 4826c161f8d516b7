/*
 * Makes a one-way binding to the localizer's Tick property whose converter ignores the tick value
 * and returns the localizer's text for the stored key, so every change to Tick rereads the text.
 * The extension and the converter share only the key, which is fixed when the binding is created.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace GalneRen.Desktop.Localization;

/// <summary>
/// Ein Binding auf den Key, das bei jedem Sprachwechsel neu liest.
/// In XAML gebraucht mit <c>Text="{t:Tr Key=App_Ok}"</c>.
/// </summary>
public sealed class TrExtension : MarkupExtension
{
    public string Key { get; set; } = "";

    public TrExtension() { }
    public TrExtension(string key) { Key = key; }

    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new Binding("Tick", BindingMode.Default)
        {
            Source = Localizer.Instance,
            Converter = new TrConverter(Key),
            Mode = BindingMode.OneWay,
        };
}

internal sealed class TrConverter : IValueConverter
{
    private readonly string key;
    public TrConverter(string key) { this.key = key; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Localizer.Instance[key];

    /// <summary>
    /// With the binding one-way, no value flows back to the source; this just returns null.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => null;
}
