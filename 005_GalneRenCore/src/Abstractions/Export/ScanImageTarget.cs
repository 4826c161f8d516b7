namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Upper bounds for a captured page image before it is embedded into a PDF.
/// </summary>
/// <param name="MaxLongEdgePixels">Longest edge of an embedded page image; larger images are
/// downscaled proportionally.</param>
/// <param name="JpegQuality">Recompression quality (0–100) applied to downscaled images.</param>
public sealed record ScanImageTarget(int MaxLongEdgePixels, int JpegQuality);
