/*
 * Opens the PDF for import and parses each page's content stream. It walks the stream recursively,
 * keeps the value of every string it meets in stream order, and joins them with single spaces.
 */
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace GalneRen.Tests.Rendering;

/// <summary>Reads back the text a PDF draws (strings of its content streams, joined by spaces).</summary>
internal static class PdfText
{
    public static string Of(byte[] pdf)
    {
        using var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
        var words = new List<string>();
        foreach (var page in document.Pages)
        {
            Collect(ContentReader.ReadContent(page), words);
        }

        return string.Join(" ", words);
    }

    /// <summary>
    /// Operands and nested sequences are searched in turn. Numbers, names and other items are
    /// skipped, so text split over several show operators comes back as separate words.
    /// </summary>
    private static void Collect(CSequence sequence, List<string> words)
    {
        foreach (var item in sequence)
        {
            switch (item)
            {
                case COperator op:
                    Collect(op.Operands, words);
                    break;
                case CSequence inner:
                    Collect(inner, words);
                    break;
                case CString text:
                    words.Add(text.Value);
                    break;
            }
        }
    }
}
