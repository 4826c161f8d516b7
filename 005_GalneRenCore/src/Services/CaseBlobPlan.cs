using GalneRen.Core.Abstractions;

namespace GalneRen.Core.Services;

/// <summary>
/// Welche lokalen BLOBs beim Löschen des Case entfallen dürfen, welche bleiben (ADR-0009 §Fachlicher Rahmen).
/// </summary>
/// <param name="Deletable">Gehören ausschließlich diesem Case — entfernen.</param>
/// <param name="KeptBecauseReferenced">Fremd referenziert — bleiben (D-22), niemals destruktiv.</param>
public sealed record CaseBlobPlan(
    IReadOnlyList<LocalBlobRef> Deletable,
    IReadOnlyList<LocalBlobRef> KeptBecauseReferenced);
