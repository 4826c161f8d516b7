namespace GalneRen.Sync.Client;

/// <summary>
/// Ein offener Sync-Konflikt je Entität: die lokale und die Serverfassung als Payload sowie der
/// Problem-Code des Servers. Eine fehlende lokale Fassung ohne Code steht für eine lokal
/// gelöschte Entität.
/// </summary>
public sealed record SyncConflict(
    Guid EntityId,
    string EntityType,
    string? Code,
    string? LocalPayload,
    string? ServerPayload);
