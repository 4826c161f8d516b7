using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Domain.Export;
namespace GalneRen.Core.Abstractions.Export;
/// <summary>
/// The body of a note as the rich editor holds it: the ordered blocks, each
/// either prose the therapist authored or a handwriting asset produced by
/// <see cref="HandwritingAssetBuilder" />. The renderer resolves the bytes only
/// just before export, after pseudonymising any free text.
/// </summary>
public sealed record RichNoteDraft(
    Guid? DocumentId,
    Guid? CaseId,
    Guid? AppointmentId,
    string Title,
    IReadOnlyList<RichNoteDraftBlock> Blocks,
    bool Pseudonymize,
    string? BaseRevision = null);
/// <summary>
/// The value the rich editor compares against before overwriting a note. The
/// version has to be part of it: editing body text does not touch
/// <c>ModifiedUtc</c>, so comparing timestamps alone would let a background
/// re-analysis or a second device replace the note unnoticed.
/// </summary>
public static class RichNoteRevision
{
    /// <summary>
    /// The hash covers version, title, display name, pseudonymisation flag, status, source text,
    /// every file and every signature in stored order, so a change to any of these, or a
    /// reordering, yields a different revision.
    /// </summary>
    public static string For(StoredDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        // Fields are joined with control characters that ordinary text rarely contains, so
        // neighbouring values such as title and display name cannot shift into one another and
        // still produce the same string.
        StringBuilder s = new();
        // Invariant culture keeps the version digits identical on every device locale; otherwise
        // two devices could disagree on the revision of the same note.
        s.Append(document.Version.ToString(CultureInfo.InvariantCulture))
            .Append('\u001f').Append(document.Title)
            .Append('\u001f').Append(document.DisplayName ?? string.Empty)
            .Append('\u001f').Append(document.Pseudonymized ? "1" : "0")
            .Append('\u001f').Append((int)document.Status)
            .Append('\u001f').Append(document.SourceText ?? string.Empty);

        // Files are prefixed with a different separator than signatures, so a file entry cannot be
        // read as a signature entry with the same text.
        foreach (StoredDocumentFile f in document.Files)
        {
            s.Append('\u001e').Append(f.FileName).Append('|').Append(f.BlobName)
                .Append('|').Append(f.ContentSha256 ?? string.Empty)
                .Append('|').Append((int)f.Format).Append('|').Append(f.SizeBytes);
        }
        foreach (DocumentSignature sig in document.Signatures)
        {
            // Signing times are normalised to UTC in round-trip format, so the same instant stored
            // with different offsets gives one revision.
            s.Append('\u001d').Append(sig.SignerName).Append('|').Append((int)sig.Role).Append('|')
                .Append(sig.SignedAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture))
                .Append('|').Append(sig.BlobName).Append('|').Append(sig.BlobSha256 ?? string.Empty);
        }
        // The result is an uppercase hex SHA-256 of the UTF-8 text, always 64 characters, which
        // callers compare as a plain string.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s.ToString())));
    }
}

/// <summary>Thrown when a saved note no longer exists rather than having changed.</summary>
public sealed class RichNoteMissingException : InvalidOperationException
{
    public RichNoteMissingException()
        : base("The note that this editor was opened on no longer exists.")
    {
    }
}

/// <summary>
/// A handwriting block names a blob, and the archive holding it is recreatable
/// on its own: a device can restore the database without its retained files.
/// </summary>
public sealed class RichNoteAssetMissingException : InvalidOperationException
{
    /// <summary>
    /// The blob name is kept on the exception so the caller can report or re-fetch exactly the
    /// asset that is absent.
    /// </summary>
    public RichNoteAssetMissingException(string blobName)
        : base("A retained handwriting asset is not available on this device.")
    {
        BlobName = blobName;
    }

    public string BlobName { get; }
}

/// <summary>
/// Thrown when the stored note no longer matches the revision the editor was
/// opened on. It crosses the application boundary as
/// <c>AppError.Conflict</c>, which a caller must distinguish from a save that
/// simply failed.
/// </summary>
public sealed class RichNoteConflictException : InvalidOperationException
{
    public RichNoteConflictException()
        : base("The stored note changed while it was open in the editor.")
    {
    }
}
