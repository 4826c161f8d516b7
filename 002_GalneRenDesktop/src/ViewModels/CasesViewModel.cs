/*
 * Drives the cases section of the desktop app. It loads the non-archived cases from the data store
 * into a sorted master list. That list is filtered by the search text into Cases, and by a
 * separate query into SwitcherCases for the top-bar switcher. Selecting a row records it as last
 * opened and loads a CaseDetailViewModel in the background; a load that finishes after a newer
 * selection is thrown away. ActivateAsync rebuilds the list and restores the earlier selection,
 * while a suspend flag stops the selection handler from starting a second detail load. Detail
 * edits and closed dialogs all return to ActivateAsync to refresh the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Services.CaseImport;
using GalneRen.Core.Services.Ai;
using GalneRen.App.Services;
using GalneRen.Core.Security;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Views;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class CasesViewModel : ViewModelBase, IDesktopSection
{
    private readonly IDataStore _store;
    private readonly DesktopBlobPaths _paths;
    private readonly IDocumentBlobStore _docBlobs;
    private readonly AttachmentProtectorProvider _protection;
    private readonly IContactActionService _contacts;
    private readonly LastOpenedCase _lastOpened;
    /// <summary>
    /// Unfiltered, sorted rows from the last LoadRowsAsync. Apply and ApplySwitcher both filter
    /// from this list, and it is replaced as a whole on each reload.
    /// </summary>
    private System.Collections.Generic.List<CaseRow> _all;
    /// <summary>
    /// True only inside the try block of ActivateAsync. While it is set, OnSelectedChanged returns
    /// early, so restoring the selection does not start LoadDetailAsync before ActivateAsync
    /// decides how to load the detail itself.
    /// </summary>
    private bool _suspendDetail;
    public const string ListCollapsedKey = "cases.listCollapsed";

    public CasesViewModel(IDataStore store, DesktopBlobPaths paths, IDocumentBlobStore docBlobs, AttachmentProtectorProvider protection, IContactActionService contacts, LastOpenedCase lastOpened)
    {
        _protection = protection;
        _contacts = contacts;
        _lastOpened = lastOpened;
        _store = store;
        _paths = paths;
        _docBlobs = docBlobs;
        _all = new System.Collections.Generic.List<CaseRow>();
        _searchText = "";
        Cases = new ObservableCollection<CaseRow>();
        // The collapsed state is read from the persisted layout flags under ListCollapsedKey and
        // written back in OnListCollapsedChanged.
        _listCollapsed = DesktopLayoutState.GetFlag(ListCollapsedKey);
        _switcherQuery = "";
        SwitcherCases = new ObservableCollection<CaseRow>();
    }

    [RelayCommand]
    private async Task NewCaseAsync()
    {
        // The editor's result is not inspected; the list is rebuilt after the dialog closes
        // whether or not anything was saved.
        var editor = new CaseEditorViewModel(_store, null);
        await DesktopDialogs.ShowAsync(new CaseEditorWindow { DataContext = editor });
        // Neuer Fall: Liste und Auswahl frisch aufbauen.
        await ActivateAsync();
    }

    // Fall aus einem Scan-Deckblatt anlegen — dünne Hülle um
    // den Importdialog; der Erstkontakt landet im Protokoll.
    [RelayCommand]
    private async Task NewCaseFromCoverSheetAsync()
    {
        var sp = App.Services;
        var importer = sp?.GetService(typeof(CaseImportService)) as CaseImportService;
        var committer = sp?.GetService(typeof(CaseImportCommitter)) as CaseImportCommitter;
        // Returns silently when either import service is not registered, so the command then does
        // nothing.
        if (importer is null || committer is null) return;
        var settings = sp!.GetService(typeof(GalneRen.App.Services.AppState)) as GalneRen.App.Services.AppState;
        // Local AI counts as enabled when no app state is available.
        var localAi = settings?.Settings.LocalAiEnabled ?? true;
        var model = sp.GetService(typeof(ILocalAiModel)) as ILocalAiModel;
        var clock = sp.GetService(typeof(IClock)) as IClock;
        // Without a registered model, RequiresDownload is passed as false. Without an IClock, the
        // dialog gets null instead of a date provider.
        var vm = new CaseImportViewModel(importer, committer, localAi,
                                         model?.RequiresDownload == true,
                                         clock is null ? null : () => clock.Today);
        vm.ImageProcessor = sp.GetService(typeof(IScanImageProcessor)) as IScanImageProcessor;
        await DesktopDialogs.ShowAsync(new CaseImportWindow { DataContext = vm });
        var result = vm.Result;
        // A null Result means the dialog closed without committing an import, so nothing is synced
        // or reloaded.
        if (result is null) return;
        DesktopSyncTrigger.Request("CaseImport.Sync", sp); // Auto-Sync; null im isolierten Test
        DesktopEvents.RaiseDataChanged();
        await ActivateAsync();
        // Runs after ActivateAsync so the new row exists. It searches only the filtered Cases, so
        // if the current search text hides the new case, the selection stays unchanged.
        SelectById(result.Case.Id);
    }

    // Die Fallliste lebt links ähnlich wie die Aufgabenleiste; Einklappen
    // gibt dem Detailbereich die volle Breite zurück.
    public ObservableCollection<CaseRow> Cases { get; }
    public bool ListExpanded => !ListCollapsed;

    [RelayCommand]
    private void ToggleList() => ListCollapsed = !ListCollapsed;

    // Der Fall-Schalter bietet dieselben Fälle in der oberen Zeile an.
    public ObservableCollection<CaseRow> SwitcherCases { get; }
    public string CurrentCaseTitle => Selected?.Title ?? Localizer.T("Cases_NoneSelected");

    [RelayCommand]
    private void PickCase(CaseRow row)
    {
        SwitcherOpen = false;
        if (row is null)
            return;
        // The switcher offers every loaded case regardless of the search box. If the picked row is
        // filtered out of the list, clearing SearchText makes it visible again before it is
        // selected.
        if (!Cases.Contains(row))
            SearchText = "";
        Selected = row;
    }

    /// <summary>
    /// Closing the switcher also resets its query and empties its results through
    /// OnSwitcherOpenChanged.
    /// </summary>
    public void CoverForPrivacy() => SwitcherOpen = false;

    private void ApplySwitcher()
    {
        // Uses the same matching as Apply: a case-insensitive substring test on title or file
        // number. An empty or whitespace-only query keeps every case.
        var q = SwitcherQuery?.Trim();
        SwitcherCases.Clear();
        foreach (var c in _all.Where(c =>
            string.IsNullOrEmpty(q) ||
            c.Title.Contains(q!, StringComparison.OrdinalIgnoreCase) ||
            (c.FileNumber?.Contains(q!, StringComparison.OrdinalIgnoreCase) ?? false)))
            SwitcherCases.Add(c);
    }

    /// <summary>Wählt nach dem Import den eben angelegten Fall in der Liste aus.</summary>
    public void SelectById(Guid caseId)
    {
        var row = Cases.FirstOrDefault(c => c.Id == caseId);
        if (row is not null) Selected = row;
    }

    private async Task LoadDetailAsync(CaseRow? row)
    {
        if (row is null)
        {
            Detail = null;
            return;
        }
        // Skips the reload when the shown detail already belongs to this case.
        if (Detail is not null && Detail.CaseId == row.Id)
            return;
        var c = await _store.Cases.GetAsync(row.Id);
        // A later selection has replaced this one while the case was being read.
        if (Selected?.Id != row.Id)
            return;
        if (c is null)
        {
            Detail = null;
            return;
        }
        var detail = new CaseDetailViewModel(_store, _paths, _docBlobs, _protection, _contacts, c);
        // Any change in the detail reloads the whole list through ActivateAsync. That call keeps
        // this detail instance, because its CaseId still matches Selected.
        detail.Changed += () => _ = ReloadListKeepingSelectionAsync();
        Detail = detail;
        await detail.ActivateAsync();
    }

    /// <summary>Nach Inline-Edits: Liste aktualisieren, aber die gewählte
    /// Zeile nicht verlieren.</summary>
    private Task ReloadListKeepingSelectionAsync() => ActivateAsync();

    /// <summary>
    /// Programmaktiv beim Hauptnavi-Wechsel.
    /// </summary>
    public async Task ActivateAsync()
    {
        // The selection to restore comes from the current row first, then the shown detail, then
        // the persisted last-opened id. On a first activation, for example, only the last-opened
        // id is set.
        var preservedSelectionId = Selected?.Id ?? Detail?.CaseId ?? _lastOpened.CaseId;
        _suspendDetail = true;
        try
        {
            await LoadRowsAsync();
            // Auswahl genau einmal auflösen, solange das Nachladen des Details
            // unterdrückt ist.
            Selected = preservedSelectionId is { } oldId
                ? _all.FirstOrDefault(c => c.Id == oldId)
                : null;
        }
        finally { _suspendDetail = false; }
        if (Selected is null)
        {
            Detail = null;
            // Clears the persisted id only when it was the one that failed to resolve, that is,
            // when the case is no longer among the loaded non-archived cases. The next activation
            // then does not try it again.
            if (preservedSelectionId is { } missingId && _lastOpened.CaseId == missingId)
                _lastOpened.CaseId = null;
            return;
        }
        // An existing detail for the same case is refreshed in place rather than rebuilt.
        if (Detail is not null && Detail.CaseId == Selected.Id)
            await Detail.ActivateAsync();
        else
            await LoadDetailAsync(Selected);
    }

    private async Task LoadRowsAsync()
    {
        var all = await _store.GetCasesAsync(includeArchived: false);
        // Sorting uses the raw Alias before the fallback title is substituted, so rows whose alias
        // is null or empty sort ahead of named ones. A blank alias is shown as the first eight
        // characters of the id, e.g. "3f2504e0".
        _all = all
            .OrderBy(c => c.Alias, StringComparer.CurrentCultureIgnoreCase)
            .Select(c => new CaseRow(
                c.Id,
                string.IsNullOrWhiteSpace(c.Alias)
                    ? c.Id.ToString()[..8]
                    : c.Alias,
                c.FileNumber,
                DomainLabels.Help(c.HelpType),
                c.StartDate,
                // Rastereinblendung: ein leerer Hex erzeugte einen unsichtbaren
                // weißen Strich; fehlender Hex bekommt den App-Ocean-Ton.
                string.IsNullOrWhiteSpace(c.ColorHex) ? "#127D83" : c.ColorHex))
            .ToList();
        // Reapplies the current search text to the new rows; the switcher list is not rebuilt
        // here.
        Apply();
    }

    private void Apply()
    {
        var q = SearchText?.Trim();
        System.Collections.Generic.IEnumerable<CaseRow> view = _all;
        if (!string.IsNullOrEmpty(q))
            view = view.Where(c =>
                c.Title.Contains(q!, StringComparison.OrdinalIgnoreCase) ||
                (c.FileNumber?.Contains(q!, StringComparison.OrdinalIgnoreCase) ?? false));
        Cases.Clear();
        foreach (var c in view) Cases.Add(c);
        // IsEmpty reflects the filtered view, so it is true both when no cases exist and when the
        // search matches none.
        IsEmpty = Cases.Count == 0;
    }

    [ObservableProperty] private string _searchText;

    /// <summary>
    /// Each change refilters the in-memory list without reading the store.
    /// </summary>
    partial void OnSearchTextChanged(string value) => Apply();

    [ObservableProperty] private bool _isEmpty;

    [ObservableProperty] private CaseRow? _selected;

    partial void OnSelectedChanged(CaseRow? value)
    {
        OnPropertyChanged(nameof(CurrentCaseTitle));
        // Last-opened is updated even while a restore is suspended; a null selection leaves the
        // stored id alone.
        if (value is not null)
            _lastOpened.CaseId = value.Id;
        if (_suspendDetail)
            return;            // geschützt gegen Überschreiben beim Nachladen
        // The task is discarded. LoadDetailAsync handles a load that finishes late by checking
        // Selected again after the read.
        _ = LoadDetailAsync(value);
    }

    [ObservableProperty] private CaseDetailViewModel? _detail;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ListExpanded))] private bool _listCollapsed;

    [ObservableProperty] private bool _switcherOpen;

    [ObservableProperty] private string _switcherQuery;

    partial void OnListCollapsedChanged(bool value)
    {
        DesktopLayoutState.SetFlag(ListCollapsedKey, value);
        // Collapsing or expanding the list also closes the switcher.
        SwitcherOpen = false;
    }

    partial void OnSwitcherOpenChanged(bool value)
    {
        // When the switcher opens, resetting a non-empty query already refilters through
        // OnSwitcherQueryChanged. The explicit call covers a query that was already empty, where
        // no change fires.
        SwitcherQuery = "";
        if (value) ApplySwitcher(); else SwitcherCases.Clear();
    }

    partial void OnSwitcherQueryChanged(string value)
    {
        // Edits to the query only refilter while the switcher is open.
        if (SwitcherOpen) ApplySwitcher();
    }
}
