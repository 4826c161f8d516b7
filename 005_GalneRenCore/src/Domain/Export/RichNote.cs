using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain.Export;

/// <summary>
/// A rich-text note: an ordered sequence of text and handwritten-ink blocks.
///
/// Each ink block carries its own stroke data and its own trimmed image.
///
/// The model is pure: parsing and serializing only, no store or UI knowledge.
/// </summary>
public sealed class RichNote
{
    /// <summary>
    /// Written into every new note so later readers can tell which block layout a stored note uses.
    /// </summary>
    public const int CurrentSchemaVersion = 1;

    public int SchemaVersion { get; set; } = CurrentSchemaVersion;

    public List<RichNoteBlock> Blocks { get; set; } = [];

    /// <summary>The ink blocks in reading order.</summary>
    public IEnumerable<RichNoteInkBlock> InkBlocks => Blocks.OfType<RichNoteInkBlock>();
}

/// <summary>
/// The "kind" property selects the block type on read; a block whose kind is missing or unknown
/// fails deserialization, and Parse then treats the whole text as plain text.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(RichNoteTextBlock), "text")]
[JsonDerivedType(typeof(RichNoteInkBlock), "ink")]
public abstract class RichNoteBlock;

public sealed class RichNoteTextBlock : RichNoteBlock
{
    /// <summary>Plain text of one block; paragraphs are newline-separated.</summary>
    public string Text { get; set; } = string.Empty;
}

/// <summary>
/// One ink block. It stores its own drawing and its own trimmed image, so several ink areas in one note each
/// hold only what was written there.
/// </summary>
public sealed class RichNoteInkBlock : RichNoteBlock
{
    /// <summary>Name of this block's stroke data; null until it has been saved.</summary>
    public string? StrokesBlobName { get; set; }

    /// <summary>Image of this block's trimmed ink.</summary>
    public string ImageBlobName { get; set; } = string.Empty;

    /// <summary>Image size in pixels.</summary>
    public int Width { get; set; }

    public int Height { get; set; }
}

/// <summary>
/// The source strokes of one ink block, kept so handwriting can be edited later. <see cref="Format"/> tells
/// which drawing model <see cref="Data"/> holds, base64-encoded: "pencilkit" is a PencilKit drawing;
/// "points" is the portable stroke model.
/// </summary>
public sealed class RichNoteInkStrokes
{
    /// <summary>
    /// These strings are persisted in strokes blobs; renaming them breaks reading stored strokes.
    /// </summary>
    public const string PencilKitFormat = "pencilkit";
    public const string PointsFormat = "points";

    /// <summary>
    /// Defaults to the portable model when a stored document omits the format.
    /// </summary>
    public string Format { get; set; } = PointsFormat;
    public string Data { get; set; } = string.Empty;
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary><see cref="Data"/> decoded; empty when it is not valid base64.</summary>
    public byte[] DataBytes
    {
        get
        {
            // Corrupt data yields an empty array rather than an exception, so callers must treat
            // zero length as "no strokes".
            try { return Convert.FromBase64String(Data); }
            catch (FormatException) { return Array.Empty<byte>(); }
        }
    }

    public static RichNoteInkStrokes From(string format, int width, int height, byte[] data) => new()
    {
        Format = format,
        Width = width,
        Height = height,
        Data = Convert.ToBase64String(data),
    };
}

public static class RichNoteSerializer
{
    static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static string Serialize(RichNote note) => JsonSerializer.Serialize(note, Options);

    /// <summary>
    /// Parses stored rich-note source text. Source text that is not note JSON is presented as a single
    /// text block.
    /// </summary>
    public static RichNote Parse(string sourceText)
    {
        if (string.IsNullOrWhiteSpace(sourceText))
            return new RichNote();

        var trimmed = sourceText.TrimStart();
        // Only text starting with '{' is tried as JSON, so ordinary notes skip the parse attempt.
        if (trimmed.StartsWith('{'))
        {
            try
            {
                var parsed = JsonSerializer.Deserialize<RichNote>(trimmed, Options);
                if (parsed is not null)
                {
                    // A JSON null inside the blocks array deserializes to a null entry; removing
                    // it spares every reader a null check.
                    parsed.Blocks.RemoveAll(b => b is null);
                    return parsed;
                }
            }
            catch (JsonException)
            {
                // Not note JSON - fall through to plain text below.
            }
        }

        // The original untrimmed text is kept, so leading whitespace of a plain note survives.
        return new RichNote { Blocks = { new RichNoteTextBlock { Text = sourceText } } };
    }

    /// <summary>The persisted shape of <see cref="RichNoteInkStrokes"/>.</summary>
    public static string SerializeStrokes(RichNoteInkStrokes strokes) => JsonSerializer.Serialize(strokes, Options);

    /// <summary>Parses a persisted strokes blob; null when the bytes are not a strokes document.</summary>
    public static RichNoteInkStrokes? ParseStrokes(byte[]? json)
    {
        if (json is null || json.Length == 0)
            return null;
        try
        {
            // Deserialize returns null for the literal "null", matching the not-a-strokes-document
            // result.
            return JsonSerializer.Deserialize<RichNoteInkStrokes>(json, Options);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>The note's text blocks joined in reading order.</summary>
    public static string PlainText(RichNote note) =>
        string.Join("\n\n", note.Blocks.OfType<RichNoteTextBlock>().Select(b => b.Text).Where(t => !string.IsNullOrWhiteSpace(t)));
}
