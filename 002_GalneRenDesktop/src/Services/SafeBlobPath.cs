namespace GalneRen.Core.Storage;

/// <summary>File-name parts of stored blobs that cannot leave their folder.</summary>
public static class SafeBlobPath
{
    /// <summary>
    /// The extension without its leading dot, ASCII letters and digits only, in lower case, so a
    /// name such as ".PDF" or "../x" can never add a separator or a second dot to the path. An
    /// extension with nothing left becomes "bin".
    /// </summary>
    public static string SanitizeExtension(string? extension)
    {
        var safe = new string((extension ?? string.Empty)
            .Where(char.IsAsciiLetterOrDigit)
            .Select(char.ToLowerInvariant)
            .ToArray());
        return safe.Length == 0 ? "bin" : safe;
    }
}
