using GalneRen.Core.Domain.Export;
using GalneRen.Infrastructure.Export;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Ergebnis einer Bestätigungsvorschau samt ihrer Freigabe: Die
/// Identifikation wird beim <i>Rendern</i> vergeben, die Vorschau zeigt also bereits
/// ihre endgültige Nummer und der Speicherpfad kann sie wiederverwenden.
/// </summary>
/// <param name="Bytes">Der gestempelte Beleg.</param>
/// <param name="Format">Format des Belegs.</param>
/// <param name="Ticket">Beim Rendern vollzogene Exportakt-Registrierung (<see langword="null"/> ohne Stempeldienst).</param>
public sealed record ActivityReportRendering(
    byte[] Bytes, ExportFormat Format, ActivityReportStampTicket? Ticket)
{
    /// <summary>Bestätigungsnummer + Prüfsiegel des gerenderten Belegs (PDF-Fußzeile).</summary>
    public DocumentIdentification? Identification => Ticket?.Identification;
}
