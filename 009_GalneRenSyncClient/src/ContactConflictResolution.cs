namespace GalneRen.Sync.Client;

/// <summary>The outcome of applying a contact's conflict resolution.</summary>
public enum ContactConflictResolution { Applied, Unavailable, ChangedMeanwhile }
