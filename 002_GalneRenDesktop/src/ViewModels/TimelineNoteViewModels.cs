using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Desktop.ViewModels;

/// <summary>What the ink dialog reports back: the PNG, its pixel size and the vector truth.</summary>
public sealed record DesktopInkCapture(byte[] Png, int Width, int Height, RichNoteInkStrokes Strokes);

/// <summary>
/// One content block of the note composition. A note is an ORDERED list of text and ink rows
/// ("text, drawing, text, drawing …"). <see cref="IsText"/> /
/// <see cref="IsInk"/> let the view pick a DataTemplate per kind.
/// </summary>
public abstract class RichNoteRow : ObservableObject
{
    /// <summary>True for a text row, false for an ink row.</summary>
    public abstract bool IsText { get; }

    /// <summary>True for an ink row — the exact complement of <see cref="IsText"/>.</summary>
    public bool IsInk => !IsText;
}

/// <summary>A free-text paragraph row, edited inline.</summary>
public sealed partial class RichNoteTextRow : RichNoteRow
{
    [ObservableProperty] public partial string Text { get; set; }

    public RichNoteTextRow(string text) => Text = text;

    public override bool IsText => true;
}

/// <summary>
/// A hand drawing row. Stores the vector <see cref="Strokes"/> — the
/// re-editable truth — plus the rendered PNG and its pixel size. A freshly drawn block carries
/// no <see cref="Existing"/> block; an edited one keeps the original.
/// </summary>
public sealed partial class RichNoteInkRow : RichNoteRow
{
    /// <summary>The block already in the note when this drawing opened for editing, else null.</summary>
    public RichNoteInkBlock? Existing { get; }

    /// <summary>The vector strokes of the drawing.</summary>
    public RichNoteInkStrokes? Strokes { get; private set; }

    /// <summary>The PNG bytes of the drawing.</summary>
    public byte[]? Png { get; private set; }

    /// <summary>
    /// These give the pixel size of the PNG.
    /// </summary>
    public int Width { get; private set; }
    public int Height { get; private set; }

    /// <summary>False until edited, so a pure text edit keeps the stored PNG byte-identical.</summary>
    public bool Dirty { get; private set; }

    public RichNoteInkRow(RichNoteInkBlock? existing, byte[]? png, RichNoteInkStrokes? strokes,
        int width, int height)
    {
        Existing = existing;
        Strokes = strokes;
        Width = width;
        Height = height;
        // SetImage runs last so that Image is built from the incoming bytes.
        SetImage(png);
    }

    public override bool IsText => false;

    /// <summary>Swap in a re-edited drawing: new strokes, new PNG, new size.</summary>
    public void Replace(DesktopInkCapture capture)
    {
        // Marks the row so ToDraft re-sends bytes and strokes instead of saving by id.
        Dirty = true;
        Strokes = capture.Strokes;
        Width = capture.Width;
        Height = capture.Height;
        SetImage(capture.Png);
    }

    private void SetImage(byte[]? png)
    {
        // Png keeps the raw bytes even when they cannot be decoded below.
        Png = png;
        Bitmap? bitmap = null;
        // Null or empty bytes leave Image null.
        if (png is { Length: > 0 })
        {
            try
            {
                using var stream = new MemoryStream(png);
                bitmap = new Bitmap(stream);
            }
            catch (Exception)
            {
                // Bytes that cannot be decoded show no image rather than throwing out of the
                // constructor or Replace.
                bitmap = null;
            }
        }

        // Only Image raises change notification. Png, Strokes, Width and Height are plain
        // properties.
        Image = bitmap;
    }

    /// <summary>The save-path projection: a clean block saves by id (bytes are NEVER re-sent).</summary>
    public RichNoteDraftInk ToDraft()
    {
        if (!Dirty && Existing is not null)
            return new RichNoteDraftInk(Existing, Png: null, Width, Height, Strokes: null);

        // This branch is taken for a new block, even when it is not Dirty, and for an edited
        // existing block. Both send the full content.
        return new RichNoteDraftInk(Existing, Png, Width, Height, Strokes);
    }

    [ObservableProperty]
    public partial Bitmap? Image { get; set; }
}
