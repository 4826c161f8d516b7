namespace GalneRen.Core.Abstractions;

/// <summary>Recognizes text in an image.</summary>
public interface IImageTextRecognizer
{
    /// <summary>
    /// Returns the recognized text for the image bytes.
    /// </summary>
    Task<string> RecognizeAsync(byte[] image, CancellationToken ct = default);
}
