/*
 * Backs a list of text snippets with a search, a category filter and an edit form. ActivateAsync
 * checks the license gate, builds the user context from settings, seeds activity phrases, loads
 * every snippet into _all and calls Reload. Reload rebuilds Items from _all and runs again
 * whenever the search, category filter or hidden toggle changes. Selecting a row opens it in the
 * form, but only Personal snippets can be edited, saved or deleted. Save, Delete and ToggleHidden
 * write to the store, then rerun ActivateAsync and select the row again by its Id.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Reporting;
using GalneRen.Licensing.Contracts;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class TemplateTextsViewModel : ViewModelBase, IDesktopSection, IUnsavedChangesSource
{
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly Client.Core.IFeatureGate _featureGate;
    private readonly DesktopSyncService _syncService;
    /// <summary>
    /// Stays Empty until ActivateAsync builds it from the settings' server user and team ids; the
    /// visibility, ownership and title-conflict checks all use it.
    /// </summary>
    private TemplateTextUserContext _context = TemplateTextUserContext.Empty;
    /// <summary>
    /// Holds every snippet loaded from the store, unfiltered; Reload derives Items from it.
    /// </summary>
    private List<TemplateText> _all = new();
    /// <summary>
    /// Save and Delete act on this model. New sets it to a fresh Personal snippet, and selecting a
    /// row sets it to that row's model.
    /// </summary>
    private TemplateText? _editingModel;

    /// <summary>
    /// Index 0 means all categories; index n selects category n - 1, because FilterCategories has
    /// one extra leading entry.
    /// </summary>
    [ObservableProperty] private int _filterCategoryIndex;
    [ObservableProperty] private bool _isLicensed = true;
    [ObservableProperty] private string? _searchQuery = "";
    [ObservableProperty] private bool _showHidden;
    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private TemplateTextRow? _selected;

    // Edit state
    [ObservableProperty] private bool _isEditing;
    [ObservableProperty] private bool _isNew;
    [ObservableProperty] private string _editTitle = "";
    [ObservableProperty] private string _editText = "";
    [ObservableProperty] private int _editCategoryIndex;
    [ObservableProperty] private string _editGroup = "";
    [ObservableProperty] private bool _editActive = true;
    [ObservableProperty] private bool _editIsActivityReport;
    [ObservableProperty] private bool _editFavorite;
    [ObservableProperty] private string _error = "";

    /// <summary>
    /// This is true whenever an editable form is open, even if no field has changed.
    /// </summary>
    public bool HasUnsavedChanges => IsEditing && CanEditForm;

    public TemplateTextsViewModel(IDataStore store, IClock clock,
        Client.Core.IFeatureGate featureGate, DesktopSyncService syncService)
    {
        _store = store;
        _clock = clock;
        _featureGate = featureGate;
        _syncService = syncService;
        Items = new ObservableCollection<TemplateTextRow>();

        // Nine categories, 0 to 8, which matches the clamp in Save.
        Categories = Enumerable.Range(0, 9)
            .Select(i => Strings.Get("TmplCat_" + i, Localizer.Instance.LanguageIndex)).ToArray();
        var filter = new List<string> { Localizer.T("Tmpl_AllCategories") };
        filter.AddRange(Enumerable.Range(0, 9)
            .Select(i => Strings.Get("TmplCat_" + i, Localizer.Instance.LanguageIndex)));
        FilterCategories = filter.ToArray();
    }

    public ObservableCollection<TemplateTextRow> Items { get; }
    public string[] Categories { get; }
    public string[] FilterCategories { get; }

    /// <summary>
    /// Only a new snippet or a Personal one can be edited; other scopes open read-only.
    /// </summary>
    public bool CanEditForm => IsNew || Selected?.Model.Scope == TemplateScope.Personal;
    public bool IsReadOnlySelection => IsEditing && !CanEditForm;
    public bool IsSystemSelection => Selected?.Model.Scope == TemplateScope.System;
    /// <summary>
    /// Hiding applies only to shared (non-Personal) snippets; Personal ones use the active flag
    /// instead.
    /// </summary>
    public bool CanHide => Selected?.Model is { Hidden: false, Scope: not TemplateScope.Personal };
    public bool CanUnhide => Selected?.Model is { Hidden: true, Scope: not TemplateScope.Personal };

    public async Task ActivateAsync()
    {
        IsLicensed = _featureGate.IsEnabled(LicenseFeature.TextSnippetsPro);
        // When unlicensed, the edit state and list are cleared. IsEmpty stays false, so the
        // empty-list state is not shown in place of the license state.
        if (!IsLicensed)
        {
            IsNew = false;
            IsEditing = false;
            Selected = null;
            _editingModel = null;
            Items.Clear();
            IsEmpty = false;
            return;
        }

        var settings = await _store.GetSettingsAsync();
        _context = new TemplateTextUserContext(settings.ServerUserId, settings.ServerTeamIds);
        // Seeding runs before the load, so newly seeded phrases are already in _all.
        await ActivityPhraseSeeder.EnsureSeededAsync(_store.TemplateTexts, settings.ServerUserId,
            _clock.Now.ToUniversalTime());
        var items = await _store.GetTemplateTextsAsync();
        _all = items.ToList();
        Reload();
    }

    private static string CategoryLabel(TemplateTextCategory category)
        => Strings.Get("TmplCat_" + (int)category, Localizer.Instance.LanguageIndex);

    private bool MatchesQuery(TemplateText t)
    {
        // A blank or whitespace query matches everything. The localized category label is also
        // searched, so typing a category name finds its snippets.
        var q = SearchQuery?.Trim();
        if (string.IsNullOrEmpty(q))
            return true;
        static bool Has(string? value, string q)
            => !string.IsNullOrEmpty(value) && value.Contains(q, StringComparison.CurrentCultureIgnoreCase);
        return Has(t.Title, q) || Has(t.Text, q) || Has(t.Group, q)
            || Has(CategoryLabel(t.Category), q);
    }

    /// <summary>
    /// A snippet with no owner, or a session with no known user, counts as owned.
    /// </summary>
    private bool OwnedByCurrentUser(TemplateText t)
        => t.OwnerUserId is null || _context.UserId is null
            ? true
            : t.OwnerUserId == _context.UserId;

    private bool MatchesCategory(TemplateText t)
        => FilterCategoryIndex <= 0 || (int)t.Category == FilterCategoryIndex - 1;

    private void Reload()
    {
        // The Id is kept, not the row, because the rows are rebuilt and the selection must be
        // found again among the new rows.
        var keepId = Selected?.Model.Id;
        Items.Clear();
        var visible = TemplateTextService.Search(_all, _context, SearchQuery, CategoryLabel).ToList();
        // The extra hidden shared snippets and own inactive snippets can overlap the search
        // results, which is why DistinctBy follows.
        if (ShowHidden)
        {
            // Ausgeblendete, nicht eigene Schnipsel gesondert anzeigen
            visible.AddRange(_all.Where(t =>
                t.IsActive && t.Hidden && t.Scope != TemplateScope.Personal && MatchesQuery(t)));
            // Eigene deaktivierte Schnipsel
            visible.AddRange(_all.Where(t =>
                !t.IsActive && t.Scope == TemplateScope.Personal && OwnedByCurrentUser(t) && MatchesQuery(t)));
        }
        // Display titles and duplicate flags are computed over the normally visible set plus the
        // extras, so titles are disambiguated across everything that might show.
        var titleSource = TemplateTextService.Visible(_all, _context).Concat(visible).ToList();
        var titles = TemplateTitles.DisplayTitles(titleSource, TemplateTextRow.ScopeName);
        var duplicates = TemplateTitles.Duplicates(titleSource);
        foreach (var t in visible
                     .Where(MatchesCategory)
                     .DistinctBy(t => t.Id)
                     .OrderBy(t => t.SortOrder)
                     .ThenBy(t => t.Title, StringComparer.CurrentCultureIgnoreCase))
        {
            Items.Add(new TemplateTextRow(t, this, titles.GetValueOrDefault(t.Id), duplicates.Contains(t.Id)));
        }

        IsEmpty = Items.Count == 0;
        // If the kept row no longer passes the filters, Selected becomes null; OnSelectedChanged
        // then closes the form unless a new snippet is being created.
        if (keepId is { } id)
            Selected = Items.FirstOrDefault(r => r.Model.Id == id);
    }

    private void NotifyFormState()
    {
        OnPropertyChanged(nameof(CanEditForm));
        OnPropertyChanged(nameof(IsReadOnlySelection));
        OnPropertyChanged(nameof(IsSystemSelection));
        OnPropertyChanged(nameof(CanHide));
        OnPropertyChanged(nameof(CanUnhide));
    }

    private void BeginEdit(TemplateText model)
    {
        _editingModel = model;
        EditTitle = model.Title;
        EditText = model.Text;
        // Clamped so an out-of-range stored category still maps to a valid picker index.
        EditCategoryIndex = Math.Clamp((int)model.Category, 0, Categories.Length - 1);
        EditGroup = model.Group ?? "";
        EditActive = model.IsActive;
        EditFavorite = model.IsFavorite;
        Error = "";
        IsEditing = true;
    }

    [RelayCommand]
    private void New()
    {
        if (!IsLicensed) return;
        // Selected is cleared before IsNew is set, so the selection handler closes the old form
        // first; BeginEdit then reopens it for the new model.
        Selected = null;
        IsNew = true;
        BeginEdit(new TemplateText
        {
            Scope = TemplateScope.Personal,
            OwnerUserId = _context.UserId,
        });
    }

    [RelayCommand]
    private async Task Save()
    {
        if (!IsLicensed) return;
        // Non-Personal snippets are never written from the form.
        if (_editingModel is null || _editingModel.Scope != TemplateScope.Personal)
            return;
        if (string.IsNullOrWhiteSpace(EditTitle))
        {
            Error = Localizer.T("Tmpl_TitleRequired");
            return;
        }

        // The snippet's own Id is passed in, so re-saving an unchanged title is not reported as a
        // conflict with itself.
        var conflict = TemplateTitles.FindConflict(_all, _context, EditTitle, _editingModel.Id);
        if (conflict is not null)
        {
            Error = string.Format(Localizer.T("Tmpl_TitleDuplicateFormat"),
                TemplateTextRow.ScopeName(conflict.Scope));
            return;
        }

        _editingModel.Title = EditTitle.Trim();
        _editingModel.Text = EditText ?? "";
        // Example: index 12 is stored as category 8 and index -1 as category 0.
        _editingModel.Category = (TemplateTextCategory)Math.Clamp(EditCategoryIndex, 0, 8);
        _editingModel.Group = string.IsNullOrWhiteSpace(EditGroup) ? null : EditGroup.Trim();
        _editingModel.IsActive = EditActive;
        _editingModel.IsFavorite = EditFavorite;
        // An existing owner is kept; only an ownerless snippet takes the current user.
        _editingModel.OwnerUserId ??= _context.UserId;

        await _store.TemplateTexts.UpsertAsync(_editingModel);
        var id = _editingModel.Id;
        IsNew = false;
        // A reload from the store replaces all rows, so the saved snippet is selected again by Id,
        // which reopens it in the form.
        await ActivateAsync();
        Selected = Items.FirstOrDefault(r => r.Model.Id == id);
    }

    [RelayCommand]
    private async Task Delete()
    {
        if (_editingModel is null || _editingModel.Scope != TemplateScope.Personal)
            return;
        // A server copy is deleted only when the snippet has a ServerId; the local delete follows
        // in either case.
        if (_editingModel.ServerId is { } serverId)
            await _syncService.TryDeleteTextSnippetServerAsync(serverId);
        await _store.TemplateTexts.DeleteAsync(_editingModel.Id);
        _editingModel = null;
        IsNew = false;
        IsEditing = false;
        // Selected still points at the deleted row. Reload cannot find it, sets Selected to null,
        // and the handler then closes the form.
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task ToggleHidden(TemplateTextRow? row)
    {
        // A row passed from the list takes priority over the current selection.
        var model = (row ?? Selected)?.Model;
        if (model is null || model.Scope == TemplateScope.Personal)
            return;
        // The flag is flipped on the model itself, then persisted, then the list is reloaded.
        model.Hidden = !model.Hidden;
        await _store.TemplateTexts.UpsertAsync(model);
        var id = model.Id;
        await ActivateAsync();
        Selected = Items.FirstOrDefault(r => r.Model.Id == id);
    }

    [RelayCommand]
    private void CancelEdit()
    {
        IsNew = false;
        IsEditing = false;
        _editingModel = null;
        // IsNew is cleared before Selected, so the selection handler also ends editing.
        Selected = null;
    }

    // ---------- partial sub-handlers ----------

    partial void OnFilterCategoryIndexChanged(int value) => Reload();
    partial void OnSearchQueryChanged(string? value) => Reload();
    partial void OnShowHiddenChanged(bool value) => Reload();

    /// <summary>
    /// A null selection closes the form unless a new snippet is being created; any row reopens the
    /// form with that row's values.
    /// </summary>
    partial void OnSelectedChanged(TemplateTextRow? value)
    {
        NotifyFormState();
        if (value is null)
        {
            if (!IsNew)
                IsEditing = false;
            return;
        }

        IsNew = false;
        BeginEdit(value.Model);
    }

    partial void OnIsEditingChanged(bool value) => NotifyFormState();
    partial void OnIsNewChanged(bool value) => NotifyFormState();

    /// <summary>
    /// This derived flag lets the form react when the chosen category is ActivityReport.
    /// </summary>
    partial void OnEditCategoryIndexChanged(int value)
        => EditIsActivityReport = value == (int)TemplateTextCategory.ActivityReport;
}
