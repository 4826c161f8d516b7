namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Erfolg oder Fehler beim Lesen einer Fallunterlage.
/// </summary>
/// <param name="Document">Die normalisierte Unterlage. Bei Fehlerergebnis <c>null</c>.</param>
/// <param name="Error">Der Ablehnungsgrund. Bei Erfolg <see cref="CaseImportReadError.None"/>.</param>
/// <param name="MimeType">Der gelesene MIME-Typ, sofern bekannt.</param>
public sealed record CaseImportReadResult(
    CaseImportDocument? Document,
    CaseImportReadError Error,
    string? MimeType = null)
{
    /// <summary>
    /// Success needs both a None error and a document, so a None result built with a null document
    /// still counts as failed.
    /// </summary>
    public bool Success => Error == CaseImportReadError.None && Document != null;

    /// <summary>Anzeigetext zum Fehlergrund.</summary>
    public string? ErrorMessage => Error == CaseImportReadError.None
        ? null
        : Localization.CoreStrings.Get("CaseImport_Read_" + Error);

    /// <summary>
    /// Failed results carry no document and no MIME type.
    /// </summary>
    public static CaseImportReadResult Failed(CaseImportReadError error) => new(null, error);
}
