using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// One content block while editing a rich case note. <see cref="RichNoteDraftText"/>
/// round-trips into <see cref="RichNoteTextBlock"/>; an ink block stays distinguishable
/// from both text and <see cref="RichNotePhotoBlock"/>.
/// </summary>
public abstract record RichNoteDraftBlock;

/// <summary>A text block destined for <see cref="RichNoteTextBlock"/>.</summary>
public sealed record RichNoteDraftText(string Text) : RichNoteDraftBlock;

/// <summary>
/// Ink content in an editing draft: a new drawing or the untouched content of an
/// existing block.
/// </summary>
/// <param name="Existing">The stroked block this came from, when the author did not
/// redraw it.</param>
/// <param name="Png">A fresh rasterization when the author drew — null means
/// <paramref name="Existing"/> is kept unchanged.</param>
/// <param name="Width">Fresh rasterization size (ignored when unchanged).</param>
/// <param name="Height">Fresh rasterization size (ignored when unchanged).</param>
/// <param name="Strokes">The drawn strokes.</param>
public sealed record RichNoteDraftInk(
    RichNoteInkBlock? Existing,
    byte[]? Png,
    int Width,
    int Height,
    RichNoteInkStrokes? Strokes) : RichNoteDraftBlock
{
    /// <summary>True when the author did not redraw a stroked block.</summary>
    public bool IsUnchanged => Png is null && Existing is not null;
}
