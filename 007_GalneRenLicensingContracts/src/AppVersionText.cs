namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Host-neutrale Validierung fuer die als Text gespeicherte Produktversion.
/// </summary>
public static class AppVersionText
{
    /// <summary>
    /// Maximale Zeichenlaenge konservativer Release-Versionen.
    /// </summary>
    public const int MaxLength = 64;

    /// <summary>
    /// Prueft und normalisiert <c>A.B</c> oder <c>A.B.C</c>. Nur Ziffern und
    /// Punkte sind erlaubt; eine vierte Stelle entfaellt.
    /// </summary>
    public static string? Normalize(string? value)
    {
        var text = value?.Trim();
        if (string.IsNullOrEmpty(text) ||
            text.Length > MaxLength)
        {
            return null;
        }

        // Version.TryParse accepts more than digits and dots in a component, such as a sign, so
        // this loop limits the text to digits and dots first.
        foreach (var character in text)
        {
            if (!char.IsAsciiDigit(character) && character != '.')
            {
                return null;
            }
        }

        if (!Version.TryParse(text, out var parsed))
        {
            return null;
        }

        return parsed.Build < 0
            ? $"{parsed.Major}.{parsed.Minor}"
            : $"{parsed.Major}.{parsed.Minor}.{parsed.Build}";
    }
}
