/*
 * Checks IdentificationQr against records built by one helper. The PNG must equal the bytes
 * QRCoder itself produces for the record's QrPayload at error level M and scale 4. The readable
 * lines must leave out an empty previous number and a null link, and otherwise carry both, with
 * the link as the last line.
 */
using GalneRen.Core.Domain.Export;
using GalneRen.Infrastructure.Export.Rendering;
using QRCoder;

namespace GalneRen.Tests.Rendering;

public class IdentificationQrTests
{
    /// <summary>
    /// Only the previous number and the link vary between tests, so each test changes just the part
    /// it checks.
    /// </summary>
    private static DocumentIdentification Identification(string previous, string? url) =>
        new("FF-2024-000123", 2, previous, new DateTimeOffset(2024, 3, 1, 10, 0, 0, TimeSpan.Zero), new string('b', 64), url);

    [Fact]
    public void Png_encodes_the_identification_payload()
    {
        var identification = Identification("FF-2024-000100", null);
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(identification.QrPayload, QRCodeGenerator.ECCLevel.M);

        Assert.Equal(new PngByteQRCode(data).GetGraphic(4), IdentificationQr.Png(identification));
    }

    [Fact]
    public void Lines_of_a_first_version_leave_out_previous_number_and_link()
    {
        var values = IdentificationQr.Lines(Identification(string.Empty, null)).Select(l => l.Value).ToList();

        Assert.Equal("FF-2024-000123", values[0]);
        Assert.Equal("2", values[1]);
        Assert.Contains(new string('b', 64), values);
        Assert.DoesNotContain(string.Empty, values);
    }

    [Fact]
    public void Lines_of_a_later_version_carry_previous_number_and_link()
    {
        var values = IdentificationQr.Lines(Identification("FF-2024-000100", "https://verify.example/FF-2024-000123"))
            .Select(l => l.Value).ToList();

        Assert.Contains("FF-2024-000100", values);
        Assert.Equal("https://verify.example/FF-2024-000123", values[^1]);
    }
}
