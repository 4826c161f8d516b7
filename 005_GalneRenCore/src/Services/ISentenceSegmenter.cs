namespace GalneRen.Core.Services;

/// <summary>Splits a text into sentences.</summary>
public interface ISentenceSegmenter
{
    /// <summary>
    /// Implementations return the sentences of the given text in order; the interface itself does
    /// not say what an empty text yields.
    /// </summary>
    IReadOnlyList<string> Split(string text);
}
