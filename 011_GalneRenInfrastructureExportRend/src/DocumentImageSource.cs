/*
 * Checks that image bytes can be decoded with PdfSharp before they go into a document, and makes
 * one retry using the output of PngNormalizer. Accepted bytes are paired with a "base64:" source
 * string made from them. Failures go to DocumentImageDiagnostics, tagged with a caller context
 * such as ink or signature. Placeholder supplies localized fallback text.
 */
using PdfSharp.Drawing;

namespace GalneRen.Infrastructure.Export.Rendering;

public readonly record struct DocumentImage(byte[] Bytes, string MigraDocSource);

public static class DocumentImageSource
{
    public const string InkContext = "ink";
    public const string SignatureContext = "signature";

    /// <summary>
    ///     Checks that the bytes can be decoded, retrying once with a normalized PNG. Returns false when the image
    ///     can not be decoded at all.
    /// </summary>
    public static bool TryPrepare(byte[]? bytes, string context, out DocumentImage image)
    {
        // The out value must be set on every path, so failures return default with null Bytes.
        image = default;

        if (bytes is not { Length: > 0 })
        {
            DocumentImageDiagnostics.Report(context, DocumentImageFailure.Empty, 0, "no bytes");
            return false;
        }

        if (CanDecode(bytes, out var decodeFailure))
        {
            image = Wrap(bytes);
            return true;
        }

        if (PngNormalizer.TryNormalize(bytes, out var normalized)
            && CanDecode(normalized, out _))
        {
            image = Wrap(normalized);
            return true;
        }

        // The detail is the first decode's reason, and the byte count is that of the original
        // input, not the normalized copy.
        DocumentImageDiagnostics.Report(context, DocumentImageFailure.Undecodable, bytes.Length, decodeFailure);
        return false;
    }

    public static string Placeholder(string? language)
    {
        return DocumentImageStrings.CouldNotLoad(language);
    }

    private static DocumentImage Wrap(byte[] bytes)
    {
        return new DocumentImage(bytes, "base64:" + Convert.ToBase64String(bytes));
    }

    private static bool CanDecode(byte[] bytes, out string reason)
    {
        try
        {
            // The stream is read-only over the caller's array.
            using var stream = new MemoryStream(bytes, 0, bytes.Length, false, true);
            using var image = XImage.FromStream(stream);
            // An image that decodes with zero width or height still counts as a failure.
            if (image.PixelWidth > 0 && image.PixelHeight > 0)
            {
                reason = string.Empty;
                return true;
            }

            reason = "decoded image has no pixels";
            return false;
        }
        catch (Exception exception)
        {
            reason = exception.Message;
            return false;
        }
    }
}
