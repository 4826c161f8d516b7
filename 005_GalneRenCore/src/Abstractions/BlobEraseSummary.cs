namespace GalneRen.Core.Abstractions;

/// <summary>
/// What one pass over the queued blobs did: erased, kept because still referenced, or failed
/// (and left queued).
/// </summary>
public sealed record BlobEraseSummary(int Erased, int Kept, int Failed);
