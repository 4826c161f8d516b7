using System.Globalization;
using System.Resources;

namespace GalneRen.Core.Localization;

/// <summary>Lookup for compiled input validation messages.</summary>
public static class ValidationStrings
{
    private static readonly ResourceManager Manager =
        new("GalneRen.Core.Resources.ValidationStrings", typeof(ValidationStrings).Assembly);

    /// <summary>Returns the localized value for <paramref name="key"/>, or the key itself when missing.</summary>
    public static string Get(string key) => Manager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
}
