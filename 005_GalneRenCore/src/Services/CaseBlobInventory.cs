using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Inventarisiert, welche lokalen Blob-Dateien zu einem Fall gehören, und
/// bestimmt jene, die beim Löschen mitgelöscht oder beim Klonen mitkopiert
/// werden müssen.
///
/// Bewusst ohne Reflection. Die Datei-bezogenen Eigenschaften je Art:
///
/// • <see cref="LocalBlobKind.Media"/>     → FileName / ThumbFileName
/// • <see cref="LocalBlobKind.Audio"/>     → FileName
/// • <see cref="LocalBlobKind.Sketch"/>    → FileName
/// • <see cref="LocalBlobKind.Document"/>  → <c>StoredDocumentFile.BlobName</c>
///   (eine Datei pro <c>StoredDocumentFile</c>) sowie <c>Attachment.StoredFileName</c>
/// • <see cref="LocalBlobKind.Signature"/> → <c>DocumentSignature.BlobName</c>
///   (aus <c>StoredDocument.Signatures</c> und <c>Documentation.Signatures</c>)
///   und <c>ClientSignature.FileName</c>
///
/// Weiterleitungsregel: Ein Blob, der von einem anderen Fall referenziert
/// wird, wird nie kopiert und nie gelöscht (mehrfach-referenzierter Cache).
/// </summary>
public static class CaseBlobInventory
{
    public static IEnumerable<LocalBlobRef> BlobsOf(MediaItem item)
    {
        // Empty or null names are skipped so no reference to a nameless file is produced.
        if (!string.IsNullOrEmpty(item.FileName))
            yield return new(LocalBlobKind.Media, item.FileName);
        if (!string.IsNullOrEmpty(item.ThumbFileName))
            yield return new(LocalBlobKind.Media, item.ThumbFileName);
    }

    public static IEnumerable<LocalBlobRef> BlobsOf(AudioMemo memo)
    {
        if (!string.IsNullOrEmpty(memo.FileName))
            yield return new(LocalBlobKind.Audio, memo.FileName);
    }

    public static IEnumerable<LocalBlobRef> BlobsOf(Sketch sketch)
    {
        if (!string.IsNullOrEmpty(sketch.FileName))
            yield return new(LocalBlobKind.Sketch, sketch.FileName);
    }

    /// <summary>
    /// The document's files and its signatures are returned as separate kinds, so a signature
    /// lookup also finds documents.
    /// </summary>
    public static IEnumerable<LocalBlobRef> BlobsOf(Domain.Export.StoredDocument document)
    {
        // Die eigentlichen Bytes eines StoredDocument liegen je als eigener
        // StoredDocumentFile mit eigenem BlobName vor.
        foreach (var file in document.Files)
            if (!string.IsNullOrEmpty(file.BlobName))
                yield return new(LocalBlobKind.Document, file.BlobName!);

        foreach (var sig in BlobsOf(document.Signatures))
            yield return sig;
    }

    public static IEnumerable<LocalBlobRef> BlobsOf(Documentation documentation)
        => BlobsOf(documentation.Signatures);

    public static IEnumerable<LocalBlobRef> BlobsOf(Attachment attachment)
    {
        if (!string.IsNullOrEmpty(attachment.StoredFileName))
            yield return new(LocalBlobKind.Document, attachment.StoredFileName!);
    }

    public static IEnumerable<LocalBlobRef> BlobsOf(ClientSignature signature)
    {
        if (!string.IsNullOrEmpty(signature.FileName))
            yield return new(LocalBlobKind.Signature, signature.FileName);
    }

    private static IEnumerable<LocalBlobRef> BlobsOf(IEnumerable<Domain.Export.DocumentSignature> signatures)
    {
        foreach (var sig in signatures)
            if (!string.IsNullOrEmpty(sig.BlobName))
                yield return new(LocalBlobKind.Signature, sig.BlobName!);
    }

    // ---------------------------------------------------------------------
    // Plan / Referenz-Analyse
    // ---------------------------------------------------------------------

    /// <summary>
    /// Erstellt einen vollständigen Plan für einen Fall: welche Blobs er
    /// besitzt (zu kopieren bzw. beim Löschen mitzunehmen) und welche Blobs
    /// auch fremden Fällen gehören (nicht kopieren, nicht löschen).
    /// </summary>
    public static async Task<CaseBlobPlan> PlanAsync(
        IDataStore store,
        Guid caseId,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);

        // A list, so duplicates within the case are kept until the Distinct below.
        var owned = new List<LocalBlobRef>();
        // A set, because only membership is tested; the same blob from many foreign records counts
        // once.
        var foreign = new HashSet<LocalBlobRef>();

        Split(await store.Media.AllAsync(ct).ConfigureAwait(false),
              m => m.CaseId == caseId, BlobsOf, owned, foreign);

        Split(await store.AudioMemos.AllAsync(ct).ConfigureAwait(false),
              m => m.CaseId == caseId, BlobsOf, owned, foreign);

        Split(await store.Sketches.AllAsync(ct).ConfigureAwait(false),
              s => s.CaseId == caseId, BlobsOf, owned, foreign);

        Split(await store.StoredDocuments.AllAsync(ct).ConfigureAwait(false),
              d => d.CaseId == caseId, BlobsOf, owned, foreign);

        Split(await store.Documentations.AllAsync(ct).ConfigureAwait(false),
              d => d.CaseId == caseId, BlobsOf, owned, foreign);

        Split(await store.Attachments.AllAsync(ct).ConfigureAwait(false),
              a => a.CaseId == caseId, BlobsOf, owned, foreign);

        Split(await store.ClientSignatures.AllAsync(ct).ConfigureAwait(false),
              s => s.CaseId == caseId, BlobsOf, owned, foreign);

        var own = new List<LocalBlobRef>();
        var shared = new List<LocalBlobRef>();
        // A blob listed by several records of this case appears only once; a blob also listed by
        // any record of another case goes to the shared list, so neither copying nor deleting
        // touches it.
        foreach (var blob in owned.Distinct())
            (foreign.Contains(blob) ? shared : own).Add(blob);

        return new(own, shared);
    }

    /// <summary>
    /// Prüft unabhängig von einem bestimmten Fall, ob <paramref name="blob"/>
    /// von einer irgendwo noch gültigen Entität referenziert wird. Verwendung,
    /// um beim Löschen einen Blob zu entscheiden, der geteilt sein könnte.
    /// </summary>
    public static async Task<bool> IsReferencedAsync(
        IDataStore store,
        LocalBlobRef blob,
        Guid? excludingEntityId,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(blob);

        // True when no entity is excluded or this entity is not the excluded one, so a record
        // about to be deleted does not count as still referencing its own blob.
        bool Unskip(Domain.EntityBase entity) =>
            excludingEntityId is not { } skip || entity.Id != skip;

        switch (blob.Kind)
        {
            case LocalBlobKind.Media:
                return (await store.Media.AllAsync(ct).ConfigureAwait(false))
                    .Any(m => Unskip(m) && BlobsOf(m).Contains(blob));

            case LocalBlobKind.Audio:
                return (await store.AudioMemos.AllAsync(ct).ConfigureAwait(false))
                    .Any(m => Unskip(m) && BlobsOf(m).Contains(blob));

            case LocalBlobKind.Sketch:
                return (await store.Sketches.AllAsync(ct).ConfigureAwait(false))
                    .Any(s => Unskip(s) && BlobsOf(s).Contains(blob));

            // Document blobs come from stored document files and from attachments, so both are
            // searched; the first hit ends the search.
            case LocalBlobKind.Document:
                if ((await store.StoredDocuments.AllAsync(ct).ConfigureAwait(false))
                        .Any(d => Unskip(d) && BlobsOf(d).Contains(blob)))
                    return true;
                return (await store.Attachments.AllAsync(ct).ConfigureAwait(false))
                    .Any(a => Unskip(a) && BlobsOf(a).Contains(blob));

            // Signature blobs can hang off client signatures, stored documents or documentations;
            // all three are searched in turn.
            case LocalBlobKind.Signature:
                if ((await store.ClientSignatures.AllAsync(ct).ConfigureAwait(false))
                        .Any(s => Unskip(s) && BlobsOf(s).Contains(blob)))
                    return true;
                if ((await store.StoredDocuments.AllAsync(ct).ConfigureAwait(false))
                        .Any(d => Unskip(d) && BlobsOf(d).Contains(blob)))
                    return true;
                return (await store.Documentations.AllAsync(ct).ConfigureAwait(false))
                    .Any(d => Unskip(d) && BlobsOf(d).Contains(blob));

            // An unknown kind counts as unreferenced, so the caller may delete it.
            default:
                return false;
        }
    }

    // Überladung für Aufrufer, die bereits wissen, dass sie eine einzelne
    // Entität überspringen wollen.
    public static Task<bool> IsReferencedElsewhereAsync(
        IDataStore store,
        LocalBlobRef blob,
        Guid excludingEntityId,
        CancellationToken ct = default)
        => IsReferencedAsync(store, blob, excludingEntityId, ct);

    /// <summary>
    /// Each entity's blobs go to exactly one side: owned if it belongs to the case, otherwise
    /// foreign. A blob can still land on both sides when records of different cases name it.
    /// </summary>
    private static void Split<T>(
        IReadOnlyList<T> all,
        Func<T, bool> belongsToCase,
        Func<T, IEnumerable<LocalBlobRef>> blobsOf,
        List<LocalBlobRef> owned,
        HashSet<LocalBlobRef> foreign)
    {
        foreach (var entity in all)
        {
            if (belongsToCase(entity)) owned.AddRange(blobsOf(entity));
            else foreach (var b in blobsOf(entity)) foreign.Add(b);
        }
    }
}
