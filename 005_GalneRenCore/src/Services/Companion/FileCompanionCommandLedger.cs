/*
 * Persists completed command IDs as a JSON string list in a single file and keeps the newest 500
 * in insertion order. The list is read once and cached. Both public methods work on that cached
 * list under a lock, and Complete rewrites the whole file after each new ID.
 */
using System.Text.Json;

namespace GalneRen.Core.Services.Companion;

/// <summary>
/// Dateiquittung für Pendant-Befehle: sie merkt sich nur Befehls-IDs, höchstens die letzten 500,
/// damit die Liste nicht wächst.
/// </summary>
public class FileCompanionCommandLedger : ICompanionCommandLedger
{
    private string path;
    private const int Capacity = 500;
    private readonly object _gate = new();
    private List<string>? _ids;

    public FileCompanionCommandLedger(string path) => this.path = path;

    public bool IsCompleted(string commandId)
    {
        lock (_gate) return Load().Contains(commandId);
    }

    public void Complete(string commandId)
    {
        lock (_gate)
        {
            var ids = Load();
            if (ids.Contains(commandId))
                return;

            ids.Add(commandId);
            // The oldest IDs sit at the front, so with 501 entries the first one is removed.
            if (ids.Count > Capacity)
                ids.RemoveRange(0, ids.Count - Capacity);
            Save(ids);
        }
    }

    private List<string> Load()
    {
        // After the first load the file is never read again; a missing, unreadable, invalid or
        // null JSON file starts as an empty list.
        if (_ids != null) return _ids;
        try
        {
            _ids = File.Exists(path)
                ? JsonSerializer.Deserialize<List<string>>(File.ReadAllText(path)) ?? []
                : [];
        }
        catch
        {
            _ids = [];
        }
        return _ids;
    }

    private void Save(List<string> ids)
    {
        try
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(path, JsonSerializer.Serialize(ids));
        }
        catch
        {
            // Eine verlorene Quittung führt höchstens dazu, dass ein wiederholter Befehl noch einmal ausgeführt wird.
        }
    }
}
