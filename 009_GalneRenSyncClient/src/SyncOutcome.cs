namespace GalneRen.Sync.Client;

/// <summary>Ergebnis eines oder mehrerer Sync-Vorgänge – alle Zähler über alle Vorgänge kumuliert</summary>
public sealed record SyncOutcome(
    int Pushed,
    int Applied,
    int Conflicts,
    int Pulled,
    int Revocations,
    bool FullResync = false,
    int Reconciled = 0);

/// <summary>
/// Reconcile-Zählung einer einzelnen Remote-Transaktion: wie viele ausstehende Einträge übernommen
/// und wie viele als bereinigt verbucht worden sind.
/// </summary>
public sealed record SyncReconciliation(int Removed, int Kept);
