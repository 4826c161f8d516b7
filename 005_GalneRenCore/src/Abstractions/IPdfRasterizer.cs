namespace GalneRen.Core.Abstractions;

/// <summary>Renders the pages of a PDF to images, up to a page limit.</summary>
public interface IPdfRasterizer
{
    /// <summary>
    /// At most maxPages images are returned, one per rendered page.
    /// </summary>
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(byte[] pdf, int maxPages, CancellationToken ct = default);
}
