using System.Text;
using GalneRen.Core.Localization;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
/// Opens a user's PDF with PdfSharp. No password is ever asked for: a file that needs one, one that may not
/// be changed without its owner password, or one whose encryption cannot be read is refused with a
/// <see cref="UserFacingException"/>.
/// </summary>
internal static class PdfSourceReader
{
    /// <summary>Read-only access, for reading fields and scanning objects.</summary>
    public static PdfDocument OpenForImport(byte[] pdfBytes) => Open(pdfBytes, PdfDocumentOpenMode.Import);

    /// <summary>Access for changing the document and saving it anew.</summary>
    public static PdfDocument OpenForModify(byte[] pdfBytes) => Open(pdfBytes, PdfDocumentOpenMode.Modify);

    private static PdfDocument Open(byte[] pdfBytes, PdfDocumentOpenMode mode)
    {
        var needsPassword = false;
        PdfDocument? document;
        try
        {
            document = PdfReader.Open(new MemoryStream(pdfBytes, writable: false), mode, args =>
            {
                needsPassword = true;
                args.Abort = true;
            });
        }
        catch (Exception exception) when (IsEncrypted(pdfBytes))
        {
            throw new UserFacingException(CoreStrings.Get("Doc_PdfPasswordProtected"), exception);
        }

        // An aborted password request leaves no usable document.
        if (needsPassword || document is null)
        {
            document?.Dispose();
            throw new UserFacingException(CoreStrings.Get("Doc_PdfPasswordProtected"));
        }

        return document;
    }

    private static bool IsEncrypted(byte[] pdfBytes) =>
        Encoding.Latin1.GetString(pdfBytes).Contains("/Encrypt", StringComparison.Ordinal);
}
