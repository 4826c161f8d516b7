/*
 * Creates or edits one case measure in a dialog. Fields start from the existing measure, or blank
 * for a new one, and picking a catalog entry copies its name, area and legal basis into them.
 * Saving checks the name, resolves both institution pickers (which may store new institution
 * records first), copies every field onto the entity and upserts it. Cancel, save and a successful
 * delete all end by raising RequestClose so the owner can close the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

// A measure for a case. Whatever Name/Area/LegalBasis hold at save time is copied onto the
// measure verbatim; prefilling from the catalog never keeps a live reference.
public sealed partial class MeasureEditorViewModel(
    IDataStore store, Guid caseId, CaseMeasure? existing,
    IReadOnlyList<MeasureCatalogEntry> catalog, IReadOnlyList<InstitutionReference> institutions) : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store = store;
    private readonly Guid _caseId = caseId;
    private readonly CaseMeasure _entity = existing ?? new CaseMeasure { CaseId = caseId };
    private readonly bool _isNew = existing is null;
    private readonly List<MeasureCatalogEntry> _catalog = MeasureCatalogSorted(catalog);

    public event Action? RequestClose;

    public string HeaderText { get; } = existing is null
        ? Localizer.T("MeasureEditor_New")
        : Localizer.T("MeasureEditor_Edit");
    /// <summary>
    /// Index 0 is the "none" option, so catalog entry i sits at index i + 1. The list comes from
    /// the same active-and-sorted filter as _catalog, which keeps the indices aligned.
    /// </summary>
    public string[] CatalogOptions { get; } =
        [Localizer.T("MeasureEditor_CatalogNone"), .. MeasureCatalogSorted(catalog).Select(c => c.Name)];
    public string[] Statuses { get; } = DomainLabels.MeasureStatuses;
    public bool CanDelete => !_isNew;
    /// <summary>
    /// Each picker gets its own copy of the institution list, so an institution one picker creates
    /// on resolve is not suggested by the other.
    /// </summary>
    public InstitutionPickerViewModel CostBearer { get; } = new(store, InstitutionType.CostBearer,
        institutions.ToList(), existing?.CostBearerId, existing?.CostBearerName);
    public InstitutionPickerViewModel ServiceProvider { get; } = new(store, InstitutionType.ServiceProvider,
        institutions.ToList(), existing?.ServiceProviderId, existing?.ServiceProviderName);

    [ObservableProperty] private int _catalogIndex;
    [ObservableProperty] private string _name = existing?.Name ?? "";
    [ObservableProperty] private string _area = existing?.Area ?? "";
    [ObservableProperty] private string _legalBasis = existing?.LegalBasis ?? "";
    /// <summary>
    /// The list position is used directly as the MeasureStatus value, here and in SaveAsync.
    /// </summary>
    [ObservableProperty] private int _statusIndex = (int)(existing?.Status ?? default);
    [ObservableProperty] private DateTimeOffset? _startDate = EditorHelpers.ToDto(existing?.StartDate ?? default);
    [ObservableProperty] private bool _hasEndDate = existing?.EndDate is not null;
    [ObservableProperty] private DateTimeOffset? _endDate = existing?.EndDate is { } end ? EditorHelpers.ToDto(end) : null;
    /// <summary>
    /// This uses the current culture, the same one SaveAsync parses with, so a value such as 12.5
    /// round-trips in whatever decimal format the user sees.
    /// </summary>
    [ObservableProperty] private string _approvedUnits =
        existing?.ApprovedUnits?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "";
    [ObservableProperty] private string _unitType = existing?.ApprovedUnitType ?? "";
    [ObservableProperty] private string _notes = existing?.Notes ?? "";
    [ObservableProperty] private string? _error;

    // Active catalog entries, ordered by sort order and then by name.
    private static List<MeasureCatalogEntry> MeasureCatalogSorted(
        IReadOnlyList<MeasureCatalogEntry> catalog) =>
        catalog.Where(c => c.IsActive).OrderBy(c => c.SortOrder)
            .ThenBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    partial void OnCatalogIndexChanged(int value)
    {
        // Index 0 or an out-of-range index leaves the fields as they are, so going back to "none"
        // keeps earlier copied values. Index 2, for example, copies _catalog[1].
        if (value <= 0 || value > _catalog.Count) return;
        var picked = _catalog[value - 1];
        Name = picked.Name;
        Area = picked.Area ?? "";
        LegalBasis = picked.LegalBasis ?? "";
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SaveAsync()
    {
        var name = EditorHelpers.Clean(Name);
        if (name is null)
        {
            Error = Localizer.T("MeasureEditor_ErrName");
            return;
        }

        // Pickers resolve before their values are read, so SelectedId and Text reflect the reused
        // or newly created record. Any new institution is already stored before the measure upsert
        // runs.
        await CostBearer.ResolveAsync();
        await ServiceProvider.ResolveAsync();

        _entity.CaseId = _caseId;
        _entity.Name = name;
        _entity.Area = EditorHelpers.Clean(Area);
        _entity.LegalBasis = EditorHelpers.Clean(LegalBasis);
        _entity.Status = (MeasureStatus)StatusIndex;
        _entity.StartDate = EditorHelpers.ToDate(StartDate);
        // With HasEndDate unticked, any chosen end date is dropped.
        _entity.EndDate = HasEndDate ? EditorHelpers.ToDate(EndDate) : null;
        _entity.CostBearerId = CostBearer.SelectedId;
        _entity.CostBearerName = EditorHelpers.Clean(CostBearer.Text);
        _entity.ServiceProviderId = ServiceProvider.SelectedId;
        _entity.ServiceProviderName = EditorHelpers.Clean(ServiceProvider.Text);
        // Empty or unparseable text is saved as null rather than reported as an error.
        _entity.ApprovedUnits = decimal.TryParse(ApprovedUnits, System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.CurrentCulture, out var u) ? u : null;
        _entity.ApprovedUnitType = EditorHelpers.Clean(UnitType);
        _entity.Notes = EditorHelpers.Clean(Notes);

        await _store.Measures.UpsertAsync(_entity);
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        // A measure that was never stored has nothing to delete, so this only closes.
        if (_isNew) { RequestClose?.Invoke(); return; }
        await _store.Measures.DeleteAsync(_entity.Id);
        RequestClose?.Invoke();
    }
}
