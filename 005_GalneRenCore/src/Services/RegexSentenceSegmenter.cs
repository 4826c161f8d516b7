using System.Text.RegularExpressions;

namespace GalneRen.Core.Services;

/// <summary>
/// Splits text into sentences at sentence-ending punctuation (. ! ?) followed by whitespace and at
/// line breaks. Empty pieces are dropped; an empty text yields no sentences.
/// </summary>
public sealed partial class RegexSentenceSegmenter : ISentenceSegmenter
{
    public IReadOnlyList<string> Split(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return [];
        return Boundary().Split(text)
            .Select(s => s.Trim())
            .Where(s => s.Length > 0)
            .ToList();
    }

    [GeneratedRegex(@"(?<=[.!?…])\s+|\r?\n+")]
    private static partial Regex Boundary();
}
