namespace GalneRen.Core.Abstractions;

/// <summary>
/// Archive of blobs addressed by relative path; the default members below build listing, copying
/// and sessions on ReadAll and BeginReplace alone.
/// </summary>
public interface IBlobArchive
{
    /// <summary>Liest die Blobs des Archivs in voller Länge ein.</summary>
    IReadOnlyList<BlobFile> ReadAll();
    /// <summary>Beginnt das Ersetzen des Archivinhalts durch <paramref name="files"/> unter
    /// <paramref name="token"/>.</summary>
    IBlobReplacement BeginReplace(IReadOnlyList<BlobFile> files, string token);
    /// <summary>
    /// Takes the token of the last committed replacement; what happens to other pending state is up
    /// to the implementation.
    /// </summary>
    void RecoverPending(string committedToken);

    /// <summary>Listet die relativen Blob-Pfade des Archivs.</summary>
    /// <remarks>Der Default liest dazu alle Blobs über <see cref="ReadAll"/>.</remarks>
    IReadOnlyList<string> ListBlobPaths()
    {
        var paths = new List<string>();
        // The default loads every blob's full content just to collect paths, so cost grows with
        // archive size.
        foreach (var file in ReadAll())
            paths.Add(file.RelativePath);
        return paths;
    }

    /// <summary>Schreibt den Blob am <paramref name="relativePath"/> in <paramref name="destination"/>.</summary>
    /// <exception cref="FileNotFoundException">Der Blob existiert im Archiv nicht.</exception>
    /// <remarks>Der Default liest dazu alle Blobs über <see cref="ReadAll"/>.</remarks>
    async Task CopyBlobToAsync(string relativePath, Stream destination, CancellationToken ct = default)
    {
        foreach (var file in ReadAll())
        {
            // Ordinal match, so paths differing only in case are distinct; the first match wins if
            // a path occurs twice.
            if (!string.Equals(file.RelativePath, relativePath, StringComparison.Ordinal)) continue;
            await destination.WriteAsync(file.Content, ct).ConfigureAwait(false);
            return;
        }
        // Reached only when no blob matched; the message carries the requested path.
        throw new FileNotFoundException(relativePath);
    }

    /// <summary>Beginnt eine neue Sitzung. Der Default puffert die Inhalte im Speicher.</summary>
    IBlobReplaceSession BeginReplaceSession() => new BufferedBlobReplaceSession(this);
}

/// <summary>Gepuffert implementiertes <see cref="IBlobArchive.BeginReplaceSession"/> über
/// <see cref="IBlobArchive.BeginReplace"/> — voll korrekt, aber hält den Bundle-Inhalt im Speicher.</summary>
public sealed class BufferedBlobReplaceSession : IBlobReplaceSession, IDisposable
{
    private IBlobArchive _archive;
    private readonly List<BlobFile> _files;

    public BufferedBlobReplaceSession(IBlobArchive archive) { _archive = archive; _files = []; }

    public async Task StageAsync(string relativePath, Stream content, CancellationToken ct = default)
    {
        // The whole staged stream is held in memory until Complete, since BeginReplace needs byte
        // arrays.
        using var buffer = new MemoryStream();
        await content.CopyToAsync(buffer, ct).ConfigureAwait(false);
        // Staging the same path twice adds both entries; duplicates are passed on as they are.
        _files.Add(new BlobFile(relativePath, buffer.ToArray()));
    }

    /// <summary>
    /// Hands over the live list, so staging after Complete changes what the replacement sees.
    /// </summary>
    public IBlobReplacement Complete(string token) => _archive.BeginReplace(_files, token);

    public void Dispose() { }
}
