namespace GalneRen.Sync.Client;

/// <summary>
/// Decides whether a data room entry can be previewed directly in the app.
/// </summary>
public static class DataRoomFileTypes
{
    /// <summary>
    /// Lookup ignores case, so ".PDF" and ".pdf" both match.
    /// </summary>
    static readonly HashSet<string> Previewable = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".txt", ".rtf", ".md", ".csv",
        ".doc", ".docx", ".odt",
        ".xls", ".xlsx", ".ods",
        ".ppt", ".pptx", ".odp",
        ".png", ".jpg", ".jpeg", ".gif", ".heic", ".heif", ".tif", ".tiff", ".bmp", ".webp",
        ".mp3", ".m4a", ".wav", ".mp4", ".m4v", ".mov"
    };

    public static bool CanPreview(string name)
    {
        // A trailing dot or space rewrites the extension (Windows strips it on access), so
        // such a name must not get an in-app preview.
        if (string.IsNullOrWhiteSpace(name) || name != name.TrimEnd('.', ' '))
            return false;
        // A name without an extension yields an empty string, which is not in the set, so it is
        // not previewable.
        return Previewable.Contains(Path.GetExtension(name));
    }
}
