/*
 * Row models for a grouped case-file list: each entry row wraps a CaseFileEntry with display
 * strings, flags and optional history rows, and each group row collects entry rows under one
 * section with a counted header.
 */
using System.Collections.ObjectModel;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

public sealed record CaseFileEntryRow(
    CaseFileEntry Entry,
    string DisplayName,
    string SectionTitle,
    string Format,
    string Provenance,
    string Status,
    bool   IsEditable,
    bool   IsSigned,
    bool   CanRename,
    string Path,
    string FileName)
{
    public Guid   Id        => Entry.DocumentId;
    /// <summary>
    /// Editing is offered when the entry is directly editable or, failing that, revisable.
    /// </summary>
    public bool   CanEdit   => IsEditable || IsRevisable;

    /// <summary>
    /// Must be set through an initializer; otherwise it stays null despite the non-nullable type.
    /// </summary>
    public CaseFileRowActions Actions        { get; init; } = null!;
    public bool               IsRevisable    { get; init; }
    // Begleitende Aufzeichnungen (Verlaufs-Zeilen).
    public IReadOnlyList<CaseFileEntryRow> History { get; init; } = Array.Empty<CaseFileEntryRow>();
    public bool   HasHistory      => History.Count > 0;
    public string HistoryHeader   => string.Format(Localizer.T("CaseFile_History"), History.Count);
    /// <summary>
    /// The generation time is converted to local time and rendered as day.month.year hours:minutes
    /// before filling the localized format.
    /// </summary>
    public string VersionText  => string.Format(Localizer.T("CaseFile_VersionFormat"),
        Entry.Version, Entry.GeneratedAt.LocalDateTime.ToString("dd.MM.yyyy HH:mm"));
    public bool   HasStatus    => Status.Length > 0;
    public string Title        => DisplayName;
}

public sealed class CaseFileGroupRow
{
    public CaseFileGroupRow(CaseFileSection section, string sectionTitle, IEnumerable<CaseFileEntryRow> entries)
    {
        Section = section;
        SectionTitle = sectionTitle;
        Entries = new ObservableCollection<CaseFileEntryRow>(entries);
    }

    public CaseFileSection Section { get; }
    public string SectionTitle { get; }
    public ObservableCollection<CaseFileEntryRow> Entries { get; }
    public int Count => Entries.Count;
    /// <summary>
    /// A section titled "Berichte" holding 3 entries reads "Berichte (3)".
    /// </summary>
    public string Header => $"{SectionTitle} ({Count})";
}
