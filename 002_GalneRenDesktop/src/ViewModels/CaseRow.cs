/*
 * Immutable list row for a case that turns its stored fields into display values: a subtitle, a
 * one-letter initial and an accent brush.
 */
using Avalonia.Media;
using GalneRen.Core.Domain;

namespace GalneRen.Desktop.ViewModels;

/// <summary>List row for a case (picker / file selection).</summary>
public sealed record CaseRow(Guid Id, string Title, string FileNumber, string HelpType, DateOnly StartDate, string ColorHex)
{
    /// <summary>
    /// A blank FileNumber leaves only HelpType; otherwise the localized prefix, formatted with the
    /// file number, comes first.
    /// </summary>
    public string Subtitle => (string.IsNullOrWhiteSpace(FileNumber) ? "" : string.Format(Localization.Localizer.T("Cases_FileRefPrefix"), FileNumber)) + HelpType;
    public string Initial => string.IsNullOrWhiteSpace(Title) ? "?" : Title.Trim()[..1].ToUpperInvariant();
    public IBrush Accent
    {
        get
        {
            // A blank color falls back to the default, and so does any string Color.Parse rejects,
            // through the catch.
            try { return new SolidColorBrush(Color.Parse(string.IsNullOrWhiteSpace(ColorHex) ? "#127D83" : ColorHex)); }
            catch { return new SolidColorBrush(Color.Parse("#127D83")); }
        }
    }
}
