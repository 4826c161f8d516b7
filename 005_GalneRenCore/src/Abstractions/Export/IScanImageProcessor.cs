namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Normalises a captured A4 sheet into an ink-ready image:
/// perspective-corrected, glare-reduced, contrast-enhanced, with a size cap, stored as an
/// internal image. Implemented in the app layer.
/// </summary>
public interface IScanImageProcessor
{
    /// <summary>
    /// Normalises one captured page into one finished bitmap for the chosen target — the single
    /// frame on the page reflow seam (ADR-0151) + request/lower-one-frame (ADR-0160). <paramref name="page"/>
    /// carries the captured frame (its <c>ImageBlobName</c>) and the reviewed, normalised corner frame
    /// (ADR-0161). The processor applies, at ONE point: crop to the frame's bounding box, perspective-
    /// warp that box onto a display-aspect page via the existing <c>Homography</c> (bilinear), portrait
    /// mapping, M2 denoise, contrast enhancement, non-ink removal (colour keeps date-stamp ink; B/W whitens
    /// non-ink), EXIF strip, size cap, and WriteImageBlob — all in a normalized display/page coordinate
    /// space so the stored blob rotation is always 0 (saved geometry is the normalized contract).
    /// Returns the encoded bytes for the finished blob; the caller writes it.
    /// </summary>
    Task<byte[]> NormalizeAsync(
        ScannedPage page, ScanImageTarget target, CancellationToken ct = default);
}
