namespace GalneRen.Desktop.Services;

/// <summary>The result of the last sync pass (<see cref="DesktopSyncService.LastSyncState"/>).</summary>
public enum DesktopSyncState
{
    /// <summary>No pass has ended yet.</summary>
    None,

    /// <summary>Every record and file was exchanged.</summary>
    Complete,

    /// <summary>The pass ended with files pending or was paused by a policy.</summary>
    Partial,

    /// <summary>The pass failed.</summary>
    Failed,
}
