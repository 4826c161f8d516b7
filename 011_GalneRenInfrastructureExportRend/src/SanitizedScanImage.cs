namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
/// Sanitized image bytes handed to a document renderer, together with
/// their format and orientation.
/// </summary>
public sealed record SanitizedScanImage(byte[] Bytes, ScanImageKind Kind, int Orientation)
{
    /// <summary>MIME type for inline handling (data URIs, embedded attachments).</summary>
    public string MimeType => Kind == ScanImageKind.Png ? "image/png" : "image/jpeg";
}
