/*
 * Checks that DocumentImageSource.TryPrepare vets image bytes for PDF output. Arbitrary bytes,
 * empty input and a truncated PNG are all refused, and a failure is reported through the static
 * DocumentImageDiagnostics.Failed event with its context and byte count. A QR code PNG rendered by
 * QRCoder is the valid input, and it must come back re-encoded and readable by PDFsharp.
 */
using GalneRen.Infrastructure.Export.Rendering;
using PdfSharp.Drawing;
using QRCoder;

namespace GalneRen.Tests.Rendering;

public class DocumentImageSourceTests
{
    private static byte[] Png()
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode("signature", QRCodeGenerator.ECCLevel.L);
        // Two pixels per module; the acceptance test checks the decoded width of this image.
        return new PngByteQRCode(data).GetGraphic(2);
    }

    [Fact]
    public void Refuses_bytes_that_are_no_image_and_reports_why()
    {
        var reported = new List<DocumentImageDiagnostic>();
        void OnFailed(DocumentImageDiagnostic d) => reported.Add(d);
        // The event is static, so the handler is removed in finally to keep it from collecting
        // later failures.
        DocumentImageDiagnostics.Failed += OnFailed;
        try
        {
            var broken = "not an image at all"u8.ToArray();

            Assert.False(DocumentImageSource.TryPrepare(broken, DocumentImageSource.InkContext, out _));

            // Picks the report by context, since other code may raise the same static event at the
            // same time.
            var diagnostic = Assert.Single(reported, d => d.Context == DocumentImageSource.InkContext);
            Assert.Equal(DocumentImageFailure.Undecodable, diagnostic.Failure);
            Assert.Equal(broken.Length, diagnostic.ByteCount);
        }
        finally
        {
            DocumentImageDiagnostics.Failed -= OnFailed;
        }
    }

    [Fact]
    public void Refuses_an_empty_image()
    {
        Assert.False(DocumentImageSource.TryPrepare([], DocumentImageSource.SignatureContext, out _));
    }

    [Fact]
    public void Refuses_a_png_whose_image_data_is_cut_off()
    {
        var png = Png();
        // The first half of a valid PNG must be refused rather than partly decoded.
        Assert.False(DocumentImageSource.TryPrepare(png[..(png.Length / 2)], DocumentImageSource.SignatureContext, out _));
    }

    [Fact]
    public void Accepts_a_one_bit_grey_png_by_reencoding_it_for_the_pdf()
    {
        // QR codes come as 1-bit grey PNGs, which PDFsharp cannot read as they are.
        var png = Png();

        Assert.True(DocumentImageSource.TryPrepare(png, DocumentImageSource.SignatureContext, out var image));

        // Bytes that differ from the input show the image was re-encoded rather than passed
        // through.
        Assert.NotEqual(png, image.Bytes);
        using var decoded = XImage.FromStream(new MemoryStream(image.Bytes));
        Assert.Equal(58, decoded.PixelWidth);
    }
}
