namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
/// Why a page could not be carried into the PDF.
/// </summary>
/// <remarks>
/// This is not <see cref="ScanImageKind"/>. That enum names a format; a failure names why the page
/// did not come out as a bitmap.
/// </remarks>
public enum DocumentImageFailure
{
    /// <summary>The page decodes to a bitmap — no failure.</summary>
    None,

    /// <summary>The stored blob is zero bytes. Nothing to rasterise.</summary>
    Empty,

    /// <summary>
    /// The bytes cannot be decoded into a bitmap. Kept distinct from <see cref="Empty"/>.
    /// </summary>
    Undecodable,
}
