namespace GalneRen.Infrastructure.Export.Rendering;

using GalneRen.Core.Domain.Export;
using PdfSharp.Drawing;

/// <summary>Caption and printed size of a signature image, the same in every document format.</summary>
internal static class SignatureImageLayout
{
    /// <summary>The label under the signature line: the signer's role as the signature block names it.</summary>
    public static string Caption(SignatureField signature) => signature.Label.Trim();

    /// <summary>
    /// Scales the image to fill the box as far as its aspect ratio allows, e.g. 600×200 px in a 6.5×2.2 box
    /// gives 6.5×2.17. Sizes come back in the unit of the box; an image whose size cannot be read takes the
    /// whole box.
    /// </summary>
    public static (double Width, double Height) Fit(byte[] image, double maxWidth, double maxHeight)
    {
        int pixelWidth, pixelHeight;
        try
        {
            using var decoded = XImage.FromStream(new MemoryStream(image, writable: false));
            (pixelWidth, pixelHeight) = (decoded.PixelWidth, decoded.PixelHeight);
        }
        catch (Exception)
        {
            return (maxWidth, maxHeight);
        }

        if (pixelWidth <= 0 || pixelHeight <= 0)
        {
            return (maxWidth, maxHeight);
        }

        double scale = Math.Min(maxWidth / pixelWidth, maxHeight / pixelHeight);
        return (pixelWidth * scale, pixelHeight * scale);
    }
}
