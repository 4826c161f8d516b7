using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Zählt die fallbezogenen Arbeitszeiteinträge der letzten Tage, die noch nicht unterschrieben sind.
/// </summary>
public static class OpenSignatureCounter
{
    /// <summary>Anzahl der Tage (einschließlich heute), die gezählt werden.</summary>
    public const int WindowDays = 30;

    /// <summary>Wieviele Einträge im Fenster noch nicht unterschrieben sind.</summary>
    public static async Task<int> CountAsync(
        IDataStore store, DateOnly today, CancellationToken ct = default)
    {
        // The window spans 30 days including today: for today = 30 March, entries from 1 March to
        // 30 March are loaded.
        var fenster = await store.GetWorkTimeInRangeAsync(today.AddDays(-(WindowDays - 1)), today, ct: ct);
        // Entries without a case or with Guid.Empty as case id are never counted.
        return fenster.Count(IsOpen);
    }

    /// <summary>Ist der Eintrag einem Fall zugeordnet und noch nicht unterschrieben?</summary>
    public static bool IsOpen(WorkTimeEntry entry) =>
        entry.CaseId is { } id && id != Guid.Empty && entry.SignatureState == SignatureState.NotSigned;
}
