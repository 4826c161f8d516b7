/*
 * Renders the first pages of a PDF to PNG byte arrays through PDFium via P/Invoke.
 * RenderPagesAsync moves the work to the thread pool. Render takes a process-wide lock,
 * initializes the library once, pins the caller's array, opens the document from memory and
 * renders up to maxPages pages in turn. RenderPage sizes each page at 200 dpi with the longer side
 * capped, draws it on a white bitmap and hands the raw pixels to the embedded Png writer. Native
 * handles are released in finally blocks in reverse order of acquisition.
 */
using System.IO.Compression;
using System.Runtime.InteropServices;
using GalneRen.Core.Abstractions;

namespace GalneRen.Infrastructure.Import;

/// <summary>
/// Rendert PDF-Seiten mit PDFium (native Bibliothek aus den bblanchon.PDFium-Paketen) zu
/// PNG-Bildern für die Texterkennung. PDFium ist nicht threadsicher; alle Aufrufe laufen
/// nacheinander.
/// </summary>
public sealed class PdfiumRasterizer : IPdfRasterizer
{
    /// <summary>Resolution of the rendered pages; enough for text recognition of body text.</summary>
    private const double Dpi = 200;

    /// <summary>Neither side of a page image grows past this, whatever the page size.</summary>
    private const int MaxSide = 3000;

    /// <summary>
    /// Both fields are static, so all instances share one lock and one library initialization.
    /// </summary>
    private static readonly object Gate = new();
    private static bool _initialized;

    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(byte[] pdf, int maxPages, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        // A null array throws before any task exists. ct cancels a task that has not started yet
        // and is also checked between pages.
        return Task.Run<IReadOnlyList<byte[]>>(() => Render(pdf, maxPages, ct), ct);
    }

    private static List<byte[]> Render(byte[] pdf, int maxPages, CancellationToken ct)
    {
        var pages = new List<byte[]>();
        // Empty input or a non-positive page limit returns an empty list without touching PDFium.
        if (pdf.Length == 0 || maxPages <= 0) return pages;

        lock (Gate)
        {
            // The flag is read and set under the lock, so FPDF_InitLibrary runs once per process.
            if (!_initialized)
            {
                Native.FPDF_InitLibrary();
                _initialized = true;
            }

            // The document reads from this buffer for its whole lifetime, so it stays pinned.
            var pin = GCHandle.Alloc(pdf, GCHandleType.Pinned);
            try
            {
                // The password is null, so a document that needs one fails to open, and PDFium's
                // error number goes into the message.
                var doc = Native.FPDF_LoadMemDocument(pin.AddrOfPinnedObject(), pdf.Length, null);
                if (doc == IntPtr.Zero)
                    throw new InvalidDataException($"The PDF could not be opened (PDFium error {Native.FPDF_GetLastError()}).");
                try
                {
                    // Only the first maxPages pages are rendered: a 30-page PDF with maxPages 10
                    // yields 10 images. A negative page count gives none.
                    var count = Math.Min(Native.FPDF_GetPageCount(doc), maxPages);
                    for (var i = 0; i < count; i++)
                    {
                        // Cancellation is checked before each page. Pages already rendered are
                        // lost with the exception.
                        ct.ThrowIfCancellationRequested();
                        pages.Add(RenderPage(doc, i));
                    }
                }
                finally
                {
                    // The document is closed before the buffer is unpinned below, so it never
                    // outlives the memory it reads.
                    Native.FPDF_CloseDocument(doc);
                }
            }
            finally
            {
                pin.Free();
            }
        }
        return pages;
    }

    private static byte[] RenderPage(IntPtr doc, int index)
    {
        var page = Native.FPDF_LoadPage(doc, index);
        if (page == IntPtr.Zero) throw new InvalidDataException($"Page {index + 1} could not be read.");
        try
        {
            // PDF sizes are in points, 72 per inch. An A4 page of 595 by 842 points becomes about
            // 1653 by 2339 pixels and is not shrunk.
            var scale = Dpi / 72.0;
            var width = Native.FPDF_GetPageWidthF(page) * scale;
            var height = Native.FPDF_GetPageHeightF(page) * scale;
            // shrink is at most 1, so pages are only ever reduced. An A3 page of about 2339 by
            // 3308 pixels is scaled by 3000/3308 to 2121 by 3000. Max(1, …) keeps a degenerate
            // page from giving a zero size.
            var shrink = Math.Min(1.0, MaxSide / Math.Max(width, height));
            var w = Math.Max(1, (int)Math.Round(width * shrink));
            var h = Math.Max(1, (int)Math.Round(height * shrink));

            // The bitmap is created without alpha. The copy below reads four bytes per pixel with
            // blue first.
            var bitmap = Native.FPDFBitmap_Create(w, h, 0);
            if (bitmap == IntPtr.Zero) throw new OutOfMemoryException("No page bitmap.");
            try
            {
                // White paper first; PDFium only paints what the page draws.
                Native.FPDFBitmap_FillRect(bitmap, 0, 0, w, h, 0xFFFFFFFF);
                // Rotation 0 and the annotation flag render the page as stored, with its
                // annotations drawn.
                Native.FPDF_RenderPageBitmap(bitmap, page, 0, 0, w, h, 0, Native.FPDF_ANNOT);
                var stride = Native.FPDFBitmap_GetStride(bitmap);
                // The copy spans stride times height because stride can exceed width times four.
                // Png.FromBgrx steps through rows by stride for the same reason.
                var bgrx = new byte[stride * h];
                Marshal.Copy(Native.FPDFBitmap_GetBuffer(bitmap), bgrx, 0, bgrx.Length);
                return Png.FromBgrx(bgrx, w, h, stride);
            }
            finally
            {
                Native.FPDFBitmap_Destroy(bitmap);
            }
        }
        finally
        {
            // The page is closed only after its bitmap is destroyed, the reverse of the order they
            // were created.
            Native.FPDF_ClosePage(page);
        }
    }

    /// <summary>
    /// Raw PDFium entry points loaded from the native library named pdfium. Each returned IntPtr
    /// handle must be closed by the caller with the matching close or destroy call.
    /// </summary>
    private static class Native
    {
        private const string Lib = "pdfium";
        public const int FPDF_ANNOT = 0x01;

        [DllImport(Lib)] public static extern void FPDF_InitLibrary();
        [DllImport(Lib)] public static extern uint FPDF_GetLastError();
        [DllImport(Lib, CharSet = CharSet.Ansi)] public static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string? password);
        [DllImport(Lib)] public static extern void FPDF_CloseDocument(IntPtr document);
        [DllImport(Lib)] public static extern int FPDF_GetPageCount(IntPtr document);
        [DllImport(Lib)] public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
        [DllImport(Lib)] public static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Lib)] public static extern float FPDF_GetPageWidthF(IntPtr page);
        [DllImport(Lib)] public static extern float FPDF_GetPageHeightF(IntPtr page);
        [DllImport(Lib)] public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);
        [DllImport(Lib)] public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [DllImport(Lib)] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
        [DllImport(Lib)] public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
        [DllImport(Lib)] public static extern int FPDFBitmap_GetStride(IntPtr bitmap);
        [DllImport(Lib)] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
    }

    /// <summary>A minimal PNG writer: 8-bit RGB, one IDAT chunk, no filtering.</summary>
    private static class Png
    {
        /// <summary>
        /// This is the table-driven CRC-32 that PNG chunks use, built once when the class is first
        /// used.
        /// </summary>
        private static readonly uint[] CrcTable = BuildCrcTable();

        public static byte[] FromBgrx(byte[] bgrx, int width, int height, int stride)
        {
            using var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, leaveOpen: true))
            {
                // A scanline is one filter byte plus three bytes per pixel, so a 2000-pixel row
                // takes 6001 bytes. The buffer is reused for every row.
                var line = new byte[1 + width * 3];
                for (var y = 0; y < height; y++)
                {
                    // Filter type 0 (none) leads each scanline.
                    line[0] = 0;
                    var row = y * stride;
                    for (var x = 0; x < width; x++)
                    {
                        // Source pixels are four bytes in blue, green, red order. The fourth byte
                        // is skipped and the first three are written reversed as RGB.
                        line[1 + x * 3] = bgrx[row + x * 4 + 2];
                        line[2 + x * 3] = bgrx[row + x * 4 + 1];
                        line[3 + x * 3] = bgrx[row + x * 4];
                    }
                    z.Write(line);
                }
            }

            using var png = new MemoryStream();
            png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
            // The last three header bytes stay zero, which PNG reads as standard compression and
            // filtering with no interlace.
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;  // bit depth
            header[9] = 2;  // colour type RGB
            Chunk(png, "IHDR", header);
            // The ZLibStream was disposed above, which finishes the compressed stream, so raw
            // holds the complete data for the single IDAT chunk.
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", []);
            return png.ToArray();
        }

        private static void Chunk(Stream output, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, (uint)data.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            output.Write(head);
            output.Write(data);
            // The CRC covers the type and data but not the length field. It is seeded with all
            // ones and inverted at the end.
            var crc = Crc(head.AsSpan(4, 4), 0xFFFFFFFF);
            crc = Crc(data, crc) ^ 0xFFFFFFFF;
            var tail = new byte[4];
            WriteBigEndian(tail, 0, crc);
            output.Write(tail);
        }

        private static uint Crc(ReadOnlySpan<byte> data, uint crc)
        {
            foreach (var b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        /// <summary>
        /// Writes the most significant byte first, as PNG stores every integer.
        /// </summary>
        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
