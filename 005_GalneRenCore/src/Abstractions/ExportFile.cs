namespace GalneRen.Core.Abstractions;

/// <summary>Herausgabestück für Anwalt/Behörde.</summary>
/// <remarks>
/// Die Bytes kommen als Byte-Array (kleiner Fall: Berichte) ODER als Dateipfad (großer Fall —
/// große Dateien wandern über <see cref="ContentPath"/>, ohne sie ins .NET-Objekt-Heap zu heben).
/// Deshalb streamt der Pfad-Fall, statt die Datei einmal komplett zu laden.
/// </remarks>
public sealed record ExportFile
{
    private readonly byte[]? _content;

    public ExportFile(string fileName, byte[] content, string mimeType)
    {
        // Exactly one of the byte array and ContentPath is set, and every accessor branches on the
        // array being null.
        ArgumentNullException.ThrowIfNull(content);
        FileName = fileName;
        MimeType = mimeType;
        _content = content;
    }

    private ExportFile(string fileName, string contentPath, string mimeType)
    {
        FileName = fileName;
        MimeType = mimeType;
        ContentPath = contentPath;
    }

    public static ExportFile FromPath(string fileName, string contentPath, string mimeType)
    {
        // Empty paths are rejected here because Content, Length and OpenRead dereference
        // ContentPath without a check.
        ArgumentException.ThrowIfNullOrEmpty(contentPath);
        return new ExportFile(fileName, contentPath, mimeType);
    }

    public string FileName { get; }
    public string MimeType { get; }

    /// <summary>Liefert die Bytes vollständig im Arbeitsspeicher — Komfort für den kleinen Fall
    /// (Berichte); für den großen Fall nutzen die Aufrufer <see cref="OpenRead"/> bzw.
    /// <see cref="CopyToAsync"/> statt dieser Eigenschaft.</summary>
    public byte[] Content => _content ?? File.ReadAllBytes(ContentPath!);
    /// <summary>
    /// In the file case the length is read from disk on each access, so it follows later changes to
    /// that file.
    /// </summary>
    public long Length => _content is null ? new FileInfo(ContentPath!).Length : _content.Length;

    /// <summary>Pfad der ausgelagerten Datei — gesetzt nur bei <see cref="FromPath"/>.</summary>
    public string? ContentPath { get; }

    /// <summary>Öffnet die Bytes als <see cref="Stream"/>, im Speicher- wie im Dateifall. Der
    /// Aufrufer hat ihn freizugeben.</summary>
    public Stream OpenRead()
        => _content is not null
            ? new MemoryStream(_content, writable: false)
        : new FileStream(ContentPath!, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, FileOptions.SequentialScan);

    /// <summary>Schreibt die Bytes in <paramref name="destination"/>, ohne eine Datei komplett
    /// in den Speicher zu laden.</summary>
    public async Task CopyToAsync(Stream destination, CancellationToken ct = default)
    {
        // The stream is disposed here, also when copying fails or is cancelled.
        await using var source = OpenRead();
        await source.CopyToAsync(destination, ct).ConfigureAwait(false);
    }
}
