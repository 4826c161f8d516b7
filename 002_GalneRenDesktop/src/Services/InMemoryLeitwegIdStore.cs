namespace GalneRen.Desktop.Services;

/// <summary>Keeps the Leitweg-IDs for the running app only, where no file-backed store is registered.</summary>
public sealed class InMemoryLeitwegIdStore : ILeitwegIdStore
{
    private readonly Dictionary<string, string> _ids = new(StringComparer.OrdinalIgnoreCase);

    public string? Get(string buyerName) => _ids.TryGetValue(buyerName.Trim(), out var id) ? id : null;

    public void Set(string buyerName, string leitwegId)
    {
        if (string.IsNullOrWhiteSpace(leitwegId)) _ids.Remove(buyerName.Trim());
        else _ids[buyerName.Trim()] = leitwegId;
    }
}
