using System.Text.Json;

namespace GalneRen.Desktop.Services;

/// <summary>Die Leitweg-ID (Käuferreferenz der E-Rechnung) je Behörde, gemerkt über Rechnungen hinweg.</summary>
public interface ILeitwegIdStore
{
    /// <summary>The routing id last used for this buyer, or null.</summary>
    string? Get(string buyerName);

    /// <summary>Remembers the routing id for this buyer; a blank id forgets it.</summary>
    void Set(string buyerName, string leitwegId);
}

/// <summary>
/// Hält die Leitweg-IDs in einer JSON-Datei (Behördenname → ID). Die Namen werden getrimmt und
/// ohne Rücksicht auf Groß- und Kleinschreibung verglichen.
/// </summary>
public sealed class FileLeitwegIdStore : ILeitwegIdStore
{
    private readonly string _path;
    private readonly object _sync = new();

    public FileLeitwegIdStore(string path)
    {
        _path = path;
    }

    public string? Get(string buyerName)
    {
        lock (_sync)
            return Read().TryGetValue(buyerName.Trim(), out var id) ? id : null;
    }

    public void Set(string buyerName, string leitwegId)
    {
        lock (_sync)
        {
            var ids = Read();
            if (string.IsNullOrWhiteSpace(leitwegId)) ids.Remove(buyerName.Trim());
            else ids[buyerName.Trim()] = leitwegId.Trim();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            var temp = _path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(ids));
            File.Move(temp, _path, overwrite: true);
        }
    }

    /// <summary>An unreadable file counts as empty rather than failing the invoice.</summary>
    private Dictionary<string, string> Read()
    {
        try
        {
            if (File.Exists(_path)
                && JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) is { } stored)
                return new Dictionary<string, string>(stored, StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
        }
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
