// Stands in for the TesseractOCR package's Pix.Image (namespace TesseractOCR.Pix): an image loaded
// from memory for the engine. It is kept in a temporary file for the tesseract program to read;
// disposing the image deletes the file.

namespace TesseractOCR.Pix;

public sealed class Image : IDisposable
{
    private Image(string filePath) => FilePath = filePath;

    internal string FilePath { get; }

    /// <summary>Takes an encoded image (PNG, JPEG, TIFF, BMP, ...) as bytes.</summary>
    public static Image LoadFromMemory(byte[] bytes)
    {
        if (bytes.Length == 0)
        {
            throw new ArgumentException("The image is empty.", nameof(bytes));
        }

        var path = Path.Combine(Path.GetTempPath(), "ocr-" + Guid.NewGuid().ToString("N"));
        File.WriteAllBytes(path, bytes);
        return new Image(path);
    }

    public void Dispose() => File.Delete(FilePath);
}
