/*
 * Loads a case with its persons and households, then lays them out as a family map, using today's
 * date and a show-names option. Changing that option rebuilds the map from the already loaded
 * lists. The save commands render the current map to PNG with the replaceable RenderPng. They
 * either write the PNG directly or embed it in a document that is rendered to PDF, and report the
 * saved path in Status. The host handles cover-sheet export and closing, through a delegate and an
 * event.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Casework;
using CoreStrings = GalneRen.Core.Localization.CoreStrings;
using GalneRen.Desktop.Controls;
using GalneRen.Desktop.Services;
using GalneRen.Infrastructure.Export.Rendering;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// The case's family map (genogram), built from the case's persons and households and saved as a PDF
/// or a PNG.
/// </summary>
public sealed partial class FamilyMapViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly Guid _caseId;
    /// <summary>
    /// Assigned only in LoadAsync, so code that runs earlier must not dereference it directly.
    /// </summary>
    private Case _case = null!;
    /// <summary>
    /// Empty until LoadAsync, so a rebuild triggered before loading lays out a map with no people.
    /// </summary>
    private IReadOnlyList<Person> _persons = Array.Empty<Person>();
    private IReadOnlyList<Household> _households = Array.Empty<Household>();

    /// <summary>Renders the map to PNG bytes; replaceable.</summary>
    public Func<FamilyMap, byte[]> RenderPng { get; set; } = map => FamilyMapRenderer.RenderPng(map, 2d);

    [ObservableProperty] private bool _showNames = true;
    /// <summary>
    /// Null until the first rebuild, which is why both save commands check it.
    /// </summary>
    [ObservableProperty] private FamilyMap _map = null!;
    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private string _status = "";

    public FamilyMapViewModel(IDataStore store, IClock clock, Guid caseId)
    {
        _store = store;
        _clock = clock;
        _caseId = caseId;
    }

    public string Legend => CoreStrings.Get("FM_Legend");

    public async Task LoadAsync()
    {
        _case = await _store.Cases.GetAsync(_caseId);
        _persons = await _store.GetPersonsForCaseAsync(_caseId);
        _households = await _store.GetHouseholdsForCaseAsync(_caseId);
        // Runs only after all three fetches finish, so the map is built from one complete set of
        // loaded data.
        Rebuild();
    }

    private void Rebuild()
    {
        // The options object is created fresh on each rebuild, so it always carries the current
        // ShowNames value.
        Map = FamilyMapLayout.Build(_persons, _households, _clock.Today, new FamilyMapOptions { ShowNames = ShowNames });
        IsEmpty = Map.IsEmpty;
    }

    /// <summary>
    /// Generated change hook: toggling names re-lays the map at once rather than waiting for a
    /// reload.
    /// </summary>
    partial void OnShowNamesChanged(bool value) => Rebuild();

    /// <summary>
    /// Anonymous is the inverse of ShowNames. CaseAlias is null if the case has not been loaded.
    /// </summary>
    public Core.Domain.Export.DocumentModel BuildDocument(byte[] png) => FamilyMapDocument.Build(new FamilyMapDocumentRequest(
        Map, png,
        Title: Localization.Localizer.T("FM_PageTitle"),
        Date: _clock.Today, Language: System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
        Anonymous: !ShowNames, CaseAlias: _case?.Alias));

    [RelayCommand]
    private async Task SavePdf()
    {
        // The map is read once, so the same instance is checked and rendered.
        var map = Map;
        if (map is null || map.IsEmpty) return;
        // The PDF embeds the same PNG bytes that SavePng writes, wrapped in the document from
        // BuildDocument.
        byte[] pdf = new PdfRenderer().Render(BuildDocument(RenderPng(map)), Core.Domain.Export.ExportFormat.Pdf);
        var path = await DesktopSave.SaveAsync(pdf, DesktopSave.SafeName(Localization.Localizer.T("FM_PageTitle")) + ".pdf", "pdf");
        // When SaveAsync returns no path, Status keeps its previous text.
        if (path is not null) Status = string.Format(Localization.Localizer.T("Common_SavedTo"), path);
    }

    [RelayCommand]
    private async Task SavePng()
    {
        var map = Map;
        if (map is null || map.IsEmpty) return;
        var path = await DesktopSave.SaveAsync(RenderPng(map), DesktopSave.SafeName(Localization.Localizer.T("FM_PageTitle")) + ".png", "png");
        if (path is not null) Status = string.Format(Localization.Localizer.T("Common_SavedTo"), path);
    }

    /// <summary>Opens the cover sheet; the flag is true when names are left out of the map.</summary>
    public Func<bool, Task>? OpenCoverSheet { get; set; }
    /// <summary>
    /// Read on demand and not change-notified, so it reflects the delegate only as of when it is
    /// read.
    /// </summary>
    public bool CanExportCoverSheet => OpenCoverSheet is not null;

    [RelayCommand]
    private async Task ExportCoverSheet()
    {
        // Passes true when names are hidden; with no delegate set, the command does nothing.
        if (OpenCoverSheet is not null) await OpenCoverSheet(!ShowNames);
    }

    public event Action? RequestClose;

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
