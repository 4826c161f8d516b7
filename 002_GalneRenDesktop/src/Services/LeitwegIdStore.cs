using System.Text.Json;

namespace GalneRen.Desktop.Services;

/// <summary>The Leitweg-ID (buyer reference of an e-invoice) remembered per authority name.</summary>
public interface ILeitwegIdStore
{
    /// <summary>The ID last used for <paramref name="authority"/>, or null.</summary>
    string? Get(string authority);

    void Set(string authority, string leitwegId);
}

/// <summary>Keeps the IDs for the running app only.</summary>
public sealed class InMemoryLeitwegIdStore : ILeitwegIdStore
{
    private readonly Dictionary<string, string> _ids = new(StringComparer.OrdinalIgnoreCase);

    public string? Get(string authority) => _ids.TryGetValue(authority.Trim(), out var id) ? id : null;

    public void Set(string authority, string leitwegId) => _ids[authority.Trim()] = leitwegId;
}

/// <summary>Keeps the IDs in a JSON file in the data folder, so they are there after a restart.</summary>
public sealed class FileLeitwegIdStore : ILeitwegIdStore
{
    private readonly string _path;
    private readonly object _sync = new();

    public FileLeitwegIdStore(string path) => _path = path;

    public string? Get(string authority)
    {
        lock (_sync) return Load().TryGetValue(authority.Trim(), out var id) ? id : null;
    }

    public void Set(string authority, string leitwegId)
    {
        lock (_sync)
        {
            var ids = Load();
            ids[authority.Trim()] = leitwegId;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            File.WriteAllText(_path, JsonSerializer.Serialize(ids));
        }
    }

    private Dictionary<string, string> Load()
    {
        if (!File.Exists(_path)) return new(StringComparer.OrdinalIgnoreCase);
        var stored = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) ?? [];
        return new Dictionary<string, string>(stored, StringComparer.OrdinalIgnoreCase);
    }
}
