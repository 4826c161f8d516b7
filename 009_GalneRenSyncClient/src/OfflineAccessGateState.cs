namespace GalneRen.Sync.Client;

/// <summary>
/// Offline-Zugriffsstatus mit Ablauf und Policy-Version. Offline-Nutzung ist
/// nur im Zustand <see cref="OfflineAccessState.Valid"/> erlaubt.
/// </summary>
public sealed record OfflineAccessStatus(
    OfflineAccessState State,
    DateTimeOffset? ExpiresAt = null,
    int PolicyVersion = 0)
{
    /// <summary>
    /// `ExpiresAt` is not consulted here. Every state except Valid denies offline use, whatever its
    /// expiry.
    /// </summary>
    public bool AllowsOfflineUse => State == OfflineAccessState.Valid;
}

/// <summary>
/// Ergebnis einer Lesung aus dem sicheren Speicher: trägt neben dem Wert den
/// Status, damit „nichts gespeichert" von anderen Zuständen unterscheidbar ist.
/// </summary>
public sealed record OfflineAccessStorageResult(
    OfflineAccessStorageStatus Status,
    string? Value)
{
    /// <summary>Nichts gespeichert — das ist KEIN Fehler.</summary>
    public static readonly OfflineAccessStorageResult Missing = new(OfflineAccessStorageStatus.Missing, null);

    /// <summary>
    /// The value is stored as given. Only Missing carries a null value here.
    /// </summary>
    public static OfflineAccessStorageResult Found(string value) =>
        new(OfflineAccessStorageStatus.Found, value);
}
