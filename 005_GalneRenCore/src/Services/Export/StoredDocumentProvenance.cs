using System.Security.Cryptography;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Shared author/hash stamping for any model that persists a <see cref="StoredDocument"/>.
/// </summary>
public static class StoredDocumentProvenance
{
    /// <summary>SHA-256 of <paramref name="content"/>, lower-case hex — identical for the same bytes on any platform.</summary>
    public static string Sha256Hex(byte[] content)
        => Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant();

    /// <summary>
    /// Fills the practitioner as creator/last modifier on a document that has no author of its own.
    /// Synchronous, for callers that already hold the settings.
    /// </summary>
    public static void Stamp(StoredDocument document, WorkspaceSettings settings)
    {
        // A null settings object, as StampAsync passes after a failed read, leaves the document
        // untouched.
        if (settings is null) return;
        // An author name already on the document is kept; a blank professional name never
        // overwrites it.
        if (string.IsNullOrWhiteSpace(document.AuthorName) && !string.IsNullOrWhiteSpace(settings.ProfessionalName))
            document.AuthorName = settings.ProfessionalName;
        // The user id is filled independently of the name, so a document can get an id while
        // keeping its own name.
        if (document.AuthorUserId is null) document.AuthorUserId = settings.ServerUserId;
    }

    /// <summary>
    /// Looks the settings up and stamps. A failure to read the settings is swallowed: the author is
    /// provenance, and a workspace whose settings row cannot be read must not refuse the document it produced.
    /// </summary>
    public static async Task StampAsync(StoredDocument document, IDataStore store, CancellationToken ct = default)
    {
        WorkspaceSettings? settings = null;
        // Only the settings read sits inside the try; Stamp runs outside it, so its exceptions
        // still reach the caller.
        try { settings = await store.GetSettingsAsync(ct).ConfigureAwait(false); }
        catch (Exception) { /* a missing author never blocks the caller's save */ }
        Stamp(document, settings);
    }

    /// <summary>One-line description for a row — "08.07.2026 · Befund-Bericht.docx · v2 · author name".</summary>
    public static string Describe(StoredDocument document, string dateText)
    {
        // The date always comes first and the version is always present; file name and author are
        // dropped when empty, so no doubled separators appear.
        var parts = new List<string> { dateText };
        var name = document.PrimaryFileName;
        if (!string.IsNullOrEmpty(name)) parts.Add(name);
        parts.Add($"v{document.Version}");
        if (!string.IsNullOrWhiteSpace(document.AuthorName)) parts.Add(document.AuthorName);
        return string.Join(" · ", parts);
    }
}
