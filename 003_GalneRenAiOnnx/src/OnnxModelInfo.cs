namespace GalneRen.Ai.Onnx;

/// <summary>
/// Descriptor for a downloadable ONNX model bundle (decoder + tokenizer +
/// config).
/// </summary>
public sealed record OnnxModelInfo(
    string Id,
    string DisplayName,
    string BaseUrl,
    string Revision,
    IReadOnlyList<OnnxModelFile> Files)
{
    public long TotalBytes
    {
        get
        {
            long total = 0;
            foreach (OnnxModelFile f in Files)
            {
                // Non-positive sizes add nothing, so the total can undercount.
                if (f.SizeBytes <= 0) continue;
                // Saturates at long.MaxValue instead of wrapping negative when the sizes sum past
                // the range.
                if (total > long.MaxValue - f.SizeBytes) return long.MaxValue;
                total += f.SizeBytes;
            }
            return total;
        }
    }

    /// <summary>True when every file declares a plausible SHA-256 + size (manifest integrity available).</summary>
    public bool HasIntegrityMetadata =>
        Files.Count > 0 && Files.All(f => f.Sha256Hex.Length == 64 && f.SizeBytes > 0);
    /// <summary>
    /// Trimming avoids a doubled slash between base and path.
    /// </summary>
    public string FileUrl(OnnxModelFile file) =>
        BaseUrl.TrimEnd('/') + "/" + file.RelativePath;
}
