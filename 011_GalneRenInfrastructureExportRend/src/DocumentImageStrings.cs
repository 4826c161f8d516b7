namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
///     Fallback text used in place of an image that could not be read. Languages without their own text fall back
///     to German.
/// </summary>
internal static class DocumentImageStrings
{
    public static string CouldNotLoad(string? language)
    {
        return Normalize(language) switch
        {
            "en" => "Image could not be loaded",
            "es" => "No se pudo cargar la imagen",
            "fr" => "Impossible de charger l'image",
            "tr" => "Görsel yüklenemedi",
            "ru" => "Не удалось загрузить изображение",
            "pl" => "Nie można wczytać obrazu",
            _ => "Bild konnte nicht geladen werden"
        };
    }

    private static string Normalize(string? language)
    {
        // A blank or missing language maps to German, the same as any unmatched code.
        if (string.IsNullOrWhiteSpace(language))
            return "de";

        var trimmed = language.Trim().ToLowerInvariant();
        // Keeps only the first two letters, so " en-US " becomes "en"; unknown codes get the
        // German default.
        return trimmed.Length <= 2 ? trimmed : trimmed[..2];
    }
}
