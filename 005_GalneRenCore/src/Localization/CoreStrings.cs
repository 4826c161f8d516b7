using System.Globalization;
using System.Resources;

namespace GalneRen.Core.Localization;

/// <summary>Lookup for compiled core strings (defaults, content templates, AI prompts).</summary>
public static class CoreStrings
{
    /// <summary>
    /// The base name must match the embedded resource name; if it does not, Get silently returns
    /// keys instead of text.
    /// </summary>
    private static readonly ResourceManager Manager =
        new("GalneRen.Core.Resources.CoreStrings", typeof(CoreStrings).Assembly);

    /// <summary>Returns the localized value for <paramref name="key"/>, or the key itself when missing.</summary>
    public static string Get(string key) => Manager.GetString(key, CultureInfo.CurrentUICulture) ?? key;

    /// <summary>Returns the localized value formatted with <paramref name="args"/> in the current culture.</summary>
    public static string Format(string key, params object[] args) =>
        string.Format(CultureInfo.CurrentCulture, Get(key), args);
}
