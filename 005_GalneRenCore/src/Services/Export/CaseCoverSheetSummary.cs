using System.Linq;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Spec 013 FR-008..010 + FR-031 — Hilfslogik für den Cover-Screen, die Zählung
/// und die Export-Bestätigung.
/// </summary>
public static class CaseCoverSheetSummary
{
    /// <summary>
    /// Anzahl erfasster Jugendlicher = Karten MIT eingetragenem Namen. Eine
    /// unbenutzte, leere Karte zählt dabei nicht.
    /// </summary>
    public static int YoungPersonCount(CaseCoverSheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        // Whitespace-only names count as empty, so a blank card left on the sheet does not raise
        // the count; an empty list yields zero.
        return sheet.YoungPersons.Count(static p => !string.IsNullOrWhiteSpace(p.Name));
    }

    /// <summary>
    /// Anzahl weiterer Personen = Mutter + Vater (jeweils, sofern ein Name eingetragen ist)
    /// + alle befüllten Sonder­kategorien.
    /// </summary>
    public static int OtherPersonCount(CaseCoverSheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet);

        // Each parent adds at most one, so the parent part ranges from zero to two.
        var parents = (string.IsNullOrWhiteSpace(sheet.Mother.Name) ? 0 : 1)
                      + (string.IsNullOrWhiteSpace(sheet.Father.Name) ? 0 : 1);

        // A person listed in several categories is counted once per category, because no
        // duplicates are removed.
        var sonderkategorien =
            sheet.SiblingsOutsideHousehold.Count(static p => !string.IsNullOrWhiteSpace(p.Name))
            + sheet.OthersInHousehold.Count(static p => !string.IsNullOrWhiteSpace(p.Name))
            + sheet.OthersOutsideHousehold.Count(static p => !string.IsNullOrWhiteSpace(p.Name));

        return parents + sonderkategorien;
    }

    /// <summary>
    /// Spec 013 FR-031 — gewählte Formate des Covers (PDF/DOCX).
    /// </summary>
    public static IReadOnlyList<ExportFormat> Formats(bool pdf, bool docx)
    {
        // Order is fixed as PDF before DOCX regardless of selection order; with both flags false
        // the list is empty.
        var f = new List<ExportFormat>(2);
        if (pdf)
        {
            f.Add(ExportFormat.Pdf);
        }

        if (docx)
        {
            f.Add(ExportFormat.Docx);
        }

        return f;
    }
}
