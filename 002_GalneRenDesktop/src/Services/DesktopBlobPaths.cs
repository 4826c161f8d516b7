namespace GalneRen.Desktop.Services;

/// <summary>
/// The content-blob folders beside the database, one per class: documents, media, audio,
/// sketches, signatures and the data room's offline copies. Blob names are plain file names;
/// a name that would leave its folder is refused.
/// </summary>
public sealed class DesktopBlobPaths
{
    /// <summary>Creates the folders under <paramref name="root"/> (the app-data folder) if they are missing.</summary>
    public DesktopBlobPaths(string root)
    {
        Root = root;
        Documents = Path.Combine(root, "documents");
        Media = Path.Combine(root, "media");
        Audio = Path.Combine(root, "audio");
        Sketches = Path.Combine(root, "sketches");
        Signatures = Path.Combine(root, "signatures");
        // The same folder DataRoomPaths clears on sign-out.
        DataRoom = Path.Combine(root, "dataroom");
        EncryptedDirectories = [Documents, Media, Audio, Sketches, Signatures, DataRoom];
        foreach (var directory in EncryptedDirectories)
            Directory.CreateDirectory(directory);
    }

    public string Root { get; }
    public string Documents { get; }
    public string Media { get; }
    public string Audio { get; }
    public string Sketches { get; }
    public string Signatures { get; }
    public string DataRoom { get; }

    /// <summary>Every folder whose files are wrapped under the attachment key (re-wrapped on key rotation).</summary>
    public IReadOnlyList<string> EncryptedDirectories { get; }

    public string DocumentPath(string blobName) => Resolve(Documents, blobName);
    public string MediaPath(string fileName) => Resolve(Media, fileName);
    public string AudioPath(string fileName) => Resolve(Audio, fileName);
    public string SignaturePath(string fileName) => Resolve(Signatures, fileName);

    /// <summary>Like <see cref="SignaturePath"/>, but a stored name that is no plain file name gives false.</summary>
    public bool TrySignaturePath(string? fileName, out string path)
    {
        path = string.Empty;
        if (!IsPlainName(fileName)) return false;
        path = Path.Combine(Signatures, fileName!);
        return true;
    }

    private static string Resolve(string directory, string name)
    {
        if (!IsPlainName(name))
            throw new ArgumentException("A blob name must be a plain file name.", nameof(name));
        return Path.Combine(directory, name);
    }

    // Names come from stored records and from the server, so separators, ".." and rooted paths
    // are refused rather than combined.
    private static bool IsPlainName(string? name) =>
        !string.IsNullOrWhiteSpace(name)
        && name is not "." and not ".."
        && name.IndexOfAny(['/', '\\']) < 0
        && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
}
