namespace GalneRen.Tests;

internal static class TestImages
{
    /// <summary>A one-pixel PNG, where a test needs an image and not what it shows.</summary>
    public static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
}
