using System.Globalization;
using System.Resources;

namespace GalneRen.Core.Localization;

/// <summary>Lookup for compiled export strings (print templates and PDF texts).</summary>
public static class ExportStrings
{
    /// <summary>
    /// Lookups use the UI culture, while Format elsewhere formats numbers in CurrentCulture, and
    /// the two can differ.
    /// </summary>
    private static readonly ResourceManager Manager =
        new("GalneRen.Core.Resources.ExportStrings", typeof(ExportStrings).Assembly);

    /// <summary>Returns the localized value for <paramref name="key"/>, or the key itself when missing.</summary>
    public static string Get(string key) => Manager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
}
