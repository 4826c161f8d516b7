using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Listen-Regeln für die Maßnahmen eines Falls (Maßnahme M2).
/// </summary>
/// <remarks>
/// Sortiert wird nach <see cref="CaseMeasure.SortOrder"/> und bei Gleichstand am Namen —
/// andernfalls schwankt die Liste zufällig.
/// </remarks>
public static class MeasureService
{
    /// <summary>
    /// Die Maßnahmen eines Falls in ihrer Listen-Reihenfolge.
    /// </summary>
    public static IReadOnlyList<CaseMeasure> Sorted(IEnumerable<CaseMeasure> measures)
    {
        ArgumentNullException.ThrowIfNull(measures);
        // Ties on SortOrder fall back to the name, compared by current culture and ignoring case,
        // so the order of equal-rank measures can differ between locales.
        return measures.OrderBy(m => m.SortOrder).ThenBy(m => m.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>
    /// Die aktiven Maßnahmen in ihrer Listen-Reihenfolge.
    /// </summary>
    public static IReadOnlyList<CaseMeasure> Active(IEnumerable<CaseMeasure> measures)
    {
        ArgumentNullException.ThrowIfNull(measures);
        // Filtering happens before sorting, so the result keeps the same relative order as the
        // full sorted list.
        return Sorted(measures.Where(m => m.Status == MeasureStatus.Active));
    }

    /// <summary>
    /// Die eindeutig bestimmbare aktive Maßnahme — oder <see langword="null"/>, wenn es nicht
    /// <b>genau eine</b> gibt.
    /// </summary>
    /// <remarks>
    /// Bei mehreren aktiven Maßnahmen trifft die Person die Wahl, statt dass still eine
    /// ausgewählt wird.
    /// </remarks>
    public static CaseMeasure? AutoSelect(IEnumerable<CaseMeasure> measures)
    {
        // Order is irrelevant here: with zero or two or more active measures the result is null,
        // never a guess.
        ArgumentNullException.ThrowIfNull(measures);
        var active = measures.Where(m => m.Status == MeasureStatus.Active).ToList();
        // A single active measure among any number of planned, paused or ended ones is still
        // selected.
        return active.Count == 1 ? active[0] : null;
    }
}
