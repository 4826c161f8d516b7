using GalneRen.Core.Localization;

namespace GalneRen.Ai.Onnx;

/// <summary>
/// Structural checks every model descriptor passes before it is stored, downloaded or run: a
/// model id that is one plain folder name, an allowed download URL, and a file list of plain
/// relative paths with hex SHA-256 values. A placeholder entry fails here.
/// </summary>
internal static class AiModelValidation
{
    /// <summary>Letters, digits, '.', '_' and '-', starting with a letter or digit, so "." and
    /// ".." and any separator are refused.</summary>
    internal static bool IsValidModelId(string? id) =>
        !string.IsNullOrEmpty(id) && id.Length <= 128 && char.IsAsciiLetterOrDigit(id[0]) && id.All(IsNameChar);

    /// <summary>Null when the model is usable, else the reason it is not.</summary>
    internal static string? Validate(OnnxModelInfo model)
    {
        if (!IsValidModelId(model.Id))
            return AiStrings.Format("Ai_Err_InvalidModelId", model.Id);

        try
        {
            ModelDownloadManager.EnsureAllowedUrl(model.BaseUrl);
        }
        catch (ModelIntegrityException ex)
        {
            return ex.Message;
        }

        if (model.Files is null || model.Files.Count == 0)
            return AiStrings.Get("Ai_Err_NoFiles");

        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in model.Files)
        {
            // Paths use '/' between folders; every segment is a plain name, so a path stays
            // inside the model folder and two entries never name one file.
            if (string.IsNullOrEmpty(file.RelativePath)
                || !file.RelativePath.Split('/').All(s => s.Length > 0 && s != "." && s != ".." && s.All(IsNameChar))
                || !seen.Add(file.RelativePath))
                return AiStrings.Format("Ai_Err_InvalidFilePath", file.RelativePath);

            if (string.IsNullOrEmpty(file.Sha256Hex) || !file.Sha256Hex.All(char.IsAsciiHexDigit))
                return AiStrings.Format("Ai_Err_InvalidChecksum", file.RelativePath);
        }

        return null;
    }

    private static bool IsNameChar(char c) => char.IsAsciiLetterOrDigit(c) || c is '.' or '_' or '-';
}
