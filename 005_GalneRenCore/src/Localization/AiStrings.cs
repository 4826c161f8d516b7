using System.Globalization;
using System.Resources;

namespace GalneRen.Core.Localization;

/// <summary>Lookup for compiled AI-feature strings (prompts and system capability text).</summary>
public static class AiStrings
{
    /// <summary>
    /// Created once per process; the base name must match the embedded resource name, otherwise
    /// every lookup falls back to the key.
    /// </summary>
    private static readonly ResourceManager Manager =
        new("GalneRen.Core.Resources.AiStrings", typeof(AiStrings).Assembly);

    /// <summary>Returns the localized value for <paramref name="key"/>, or the key itself when missing.</summary>
    public static string Get(string key) => Manager.GetString(key, CultureInfo.CurrentUICulture) ?? key;

    /// <summary>Returns the localized value formatted with <paramref name="args"/> in the current culture.</summary>
    public static string Format(string key, params object[] args) =>
        string.Format(CultureInfo.CurrentCulture, Get(key), args);
}
