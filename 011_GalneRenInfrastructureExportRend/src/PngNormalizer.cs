using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
///     Re-encodes a PNG as plain 8-bit RGBA without interlacing. PDFsharp reads only some PNG variants (grey
///     below 8 bits, as in QR codes, and 16-bit samples are refused); every colour type, bit depth, transparency
///     chunk and Adam7 interlacing is decoded here. Ancillary chunks are dropped and CRCs are not checked, so a
///     damaged text or colour-profile chunk does not stop the image; damaged pixel data does.
/// </summary>
internal static class PngNormalizer
{
    private static readonly byte[] Signature = [137, 80, 78, 71, 13, 10, 26, 10];

    /// <summary>Adam7 passes: first column, first row, column step, row step.</summary>
    private static readonly (int X, int Y, int Dx, int Dy)[] Adam7 =
        [(0, 0, 8, 8), (4, 0, 8, 8), (0, 4, 4, 8), (2, 0, 4, 4), (0, 2, 2, 4), (1, 0, 2, 2), (0, 1, 1, 2)];

    private static readonly uint[] CrcTable = BuildCrcTable();

    public static bool TryNormalize(byte[] bytes, out byte[] normalized)
    {
        normalized = [];
        try
        {
            if (Decode(bytes) is not { } image)
            {
                return false;
            }

            normalized = Encode(image.Width, image.Height, image.Rgba);
            return true;
        }
        catch (Exception exception) when (exception is InvalidDataException or IndexOutOfRangeException or ArgumentException or OverflowException)
        {
            return false;
        }
    }

    private static (int Width, int Height, byte[] Rgba)? Decode(byte[] bytes)
    {
        if (bytes.Length < Signature.Length || !bytes.AsSpan(0, Signature.Length).SequenceEqual(Signature))
        {
            return null;
        }

        int width = 0, height = 0, depth = 0, colorType = 0, interlace = 0;
        byte[] palette = [], transparency = [];
        using var compressed = new MemoryStream();
        var position = Signature.Length;
        // A chunk is length (4), type (4), data (length) and CRC (4).
        while (position + 12 <= bytes.Length)
        {
            var length = (int)BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(position));
            var type = Encoding.ASCII.GetString(bytes, position + 4, 4);
            var data = bytes.AsSpan(position + 8, length);
            switch (type)
            {
                case "IHDR":
                    width = (int)BinaryPrimitives.ReadUInt32BigEndian(data);
                    height = (int)BinaryPrimitives.ReadUInt32BigEndian(data[4..]);
                    (depth, colorType, interlace) = (data[8], data[9], data[12]);
                    break;
                case "PLTE":
                    palette = data.ToArray();
                    break;
                case "tRNS":
                    transparency = data.ToArray();
                    break;
                case "IDAT":
                    compressed.Write(data);
                    break;
            }

            if (type == "IEND")
            {
                break;
            }

            position += 12 + length;
        }

        var channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
        if (width <= 0 || height <= 0 || channels == 0 || depth is not (1 or 2 or 4 or 8 or 16) || compressed.Length == 0)
        {
            return null;
        }

        compressed.Position = 0;
        using var inflated = new MemoryStream();
        using (var zlib = new ZLibStream(compressed, CompressionMode.Decompress))
        {
            zlib.CopyTo(inflated);
        }

        var raw = inflated.ToArray();
        var bitsPerPixel = channels * depth;
        var filterStep = Math.Max(1, bitsPerPixel / 8);
        var rgba = new byte[checked(width * height * 4)];
        var offset = 0;
        foreach (var pass in interlace == 1 ? Adam7 : [(0, 0, 1, 1)])
        {
            var passWidth = (width - pass.X + pass.Dx - 1) / pass.Dx;
            var passHeight = (height - pass.Y + pass.Dy - 1) / pass.Dy;
            if (passWidth <= 0 || passHeight <= 0)
            {
                continue;
            }

            var rowBytes = (passWidth * bitsPerPixel + 7) / 8;
            var previous = new byte[rowBytes];
            for (var row = 0; row < passHeight; row++)
            {
                var filter = raw[offset];
                var line = raw.AsSpan(offset + 1, rowBytes).ToArray();
                offset += rowBytes + 1;
                Unfilter(filter, line, previous, filterStep);
                for (var column = 0; column < passWidth; column++)
                {
                    var target = ((pass.Y + row * pass.Dy) * width + pass.X + column * pass.Dx) * 4;
                    Pixel(line, column, channels, depth, colorType, palette, transparency, rgba.AsSpan(target, 4));
                }

                previous = line;
            }
        }

        return (width, height, rgba);
    }

    private static void Unfilter(byte filter, byte[] line, byte[] previous, int step)
    {
        for (var i = 0; i < line.Length; i++)
        {
            int left = i >= step ? line[i - step] : 0, up = previous[i], upLeft = i >= step ? previous[i - step] : 0;
            line[i] = (byte)(line[i] + filter switch
            {
                0 => 0,
                1 => left,
                2 => up,
                3 => (left + up) / 2,
                4 => Paeth(left, up, upLeft),
                _ => throw new InvalidDataException("Unknown PNG filter " + filter),
            });
        }
    }

    private static int Paeth(int a, int b, int c)
    {
        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
        return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
    }

    /// <summary>Writes the RGBA value of one pixel; tRNS names a transparent grey or colour, or alphas per palette entry.</summary>
    private static void Pixel(byte[] line, int column, int channels, int depth, int colorType, byte[] palette, byte[] transparency, Span<byte> rgba)
    {
        Span<int> samples = stackalloc int[channels];
        for (var c = 0; c < channels; c++)
        {
            var bit = (column * channels + c) * depth;
            samples[c] = depth switch
            {
                16 => (line[bit / 8] << 8) | line[bit / 8 + 1],
                8 => line[bit / 8],
                _ => (line[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1),
            };
        }

        byte Scale(int sample) => depth switch
        {
            16 => (byte)(sample >> 8),
            8 => (byte)sample,
            _ => (byte)(sample * 255 / ((1 << depth) - 1)),
        };

        bool Keyed(int index, int sample) =>
            transparency.Length >= index * 2 + 2 && BinaryPrimitives.ReadUInt16BigEndian(transparency.AsSpan(index * 2)) == sample;

        switch (colorType)
        {
            case 0:
                rgba[0] = rgba[1] = rgba[2] = Scale(samples[0]);
                rgba[3] = (byte)(Keyed(0, samples[0]) ? 0 : 255);
                break;
            case 2:
                (rgba[0], rgba[1], rgba[2]) = (Scale(samples[0]), Scale(samples[1]), Scale(samples[2]));
                rgba[3] = (byte)(Keyed(0, samples[0]) && Keyed(1, samples[1]) && Keyed(2, samples[2]) ? 0 : 255);
                break;
            case 3:
                var entry = samples[0];
                (rgba[0], rgba[1], rgba[2]) = (palette[entry * 3], palette[entry * 3 + 1], palette[entry * 3 + 2]);
                rgba[3] = entry < transparency.Length ? transparency[entry] : (byte)255;
                break;
            case 4:
                rgba[0] = rgba[1] = rgba[2] = Scale(samples[0]);
                rgba[3] = Scale(samples[1]);
                break;
            default:
                (rgba[0], rgba[1], rgba[2], rgba[3]) = (Scale(samples[0]), Scale(samples[1]), Scale(samples[2]), Scale(samples[3]));
                break;
        }
    }

    private static byte[] Encode(int width, int height, byte[] rgba)
    {
        using var output = new MemoryStream();
        output.Write(Signature);
        var header = new byte[13];
        BinaryPrimitives.WriteUInt32BigEndian(header, (uint)width);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), (uint)height);
        header[8] = 8; // bit depth
        header[9] = 6; // RGBA
        WriteChunk(output, "IHDR", header);

        using var data = new MemoryStream();
        using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, leaveOpen: true))
        {
            for (var row = 0; row < height; row++)
            {
                zlib.WriteByte(0); // no filter
                zlib.Write(rgba, row * width * 4, width * 4);
            }
        }

        WriteChunk(output, "IDAT", data.ToArray());
        WriteChunk(output, "IEND", []);
        return output.ToArray();
    }

    /// <summary>Writes length, type and data, then the CRC over type and data.</summary>
    private static void WriteChunk(Stream output, string type, byte[] data)
    {
        var chunk = new byte[data.Length + 4];
        Encoding.ASCII.GetBytes(type, chunk);
        data.CopyTo(chunk, 4);
        Span<byte> number = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(number, (uint)data.Length);
        output.Write(number);
        output.Write(chunk);
        var crc = 0xFFFFFFFFu;
        foreach (var b in chunk)
        {
            crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }

        BinaryPrimitives.WriteUInt32BigEndian(number, crc ^ 0xFFFFFFFFu);
        output.Write(number);
    }

    private static uint[] BuildCrcTable()
    {
        var table = new uint[256];
        for (var n = 0u; n < 256; n++)
        {
            var c = n;
            for (var k = 0; k < 8; k++)
            {
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }

            table[n] = c;
        }

        return table;
    }
}
