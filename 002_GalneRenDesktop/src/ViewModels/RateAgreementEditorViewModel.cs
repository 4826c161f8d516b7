/*
 * Edits one rate agreement and its ordered tariff rows, then writes both back through the data
 * store. The constructor copies the entity's fields into bindable properties, wraps each item in a
 * RateItemRow sorted by SortOrder, and records the loaded item ids. AddItem and RemoveItem change
 * only the in-memory rows. SaveAsync validates, upserts the agreement, upserts every remaining row
 * with a new sort order, deletes loaded items no longer present, and then raises RequestClose;
 * Cancel closes without writing.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Billing;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Modeless editor for one cost-contribution rate agreement with its per-activity tariff items.
/// <see cref="Name"/> is the AGREEMENT name (the cost bearer), not a type name.
/// </summary>
public sealed partial class RateAgreementEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly Guid _caseId;
    private readonly Guid _measureId;
    private readonly RateAgreement _entity;
    private readonly List<ActivityType> _activities;
    /// <summary>
    /// Ids of the items passed in at construction; SaveAsync compares them with the saved ids to
    /// find rows the user removed.
    /// </summary>
    private readonly HashSet<Guid> _originalItemIds;
    private readonly BillingBasis _basis;

    [ObservableProperty] public partial string? Name { get; set; }
    [ObservableProperty] public partial string? CostBearerName { get; set; }
    [ObservableProperty] public partial string? Currency { get; set; }
    [ObservableProperty] public partial DateTimeOffset? StartDate { get; set; }
    [ObservableProperty] public partial bool HasEndDate { get; set; }
    [ObservableProperty] public partial DateTimeOffset? EndDate { get; set; }
    [ObservableProperty] public partial bool IsActive { get; set; }
    [ObservableProperty] public partial string? Error { get; set; }

    public string HeaderText { get; }
    public bool CanManage { get; }
    public bool CanViewAmounts { get; }
    public bool NoPermission => !CanManage;
    public ObservableCollection<RateItemRow> Items { get; }
    public bool NoItems => Items.Count == 0;
    public event Action? RequestClose;

    public RateAgreementEditorViewModel(IDataStore store, Guid caseId, Guid measureId, RateAgreement? agreement,
        IReadOnlyList<ServiceRateItem> items, List<ActivityType> activities, bool canManage, bool canViewAmounts,
        BillingBasis basis)
    {
        _store = store;
        _caseId = caseId;
        _measureId = measureId;
        // A null agreement produces a fresh entity bound to this case and measure, and HeaderText
        // then shows the "new" text instead of the "edit" text.
        _entity = agreement ?? new RateAgreement { CaseId = caseId, CaseMeasureId = measureId };
        _activities = activities;
        _basis = basis;
        _originalItemIds = items.Select(i => i.Id).ToHashSet();
        CanManage = canManage;
        CanViewAmounts = canViewAmounts;
        HeaderText = Localizer.T(agreement is null ? "Rates_New" : "Rates_Edit");
        Name = _entity.Name;
        CostBearerName = _entity.CostBearerName;
        Currency = _entity.Currency;
        StartDate = EditorHelpers.ToDto(_entity.StartDate);
        HasEndDate = _entity.EndDate is not null;
        // EndDate is filled only when the entity has one, and HasEndDate mirrors that so the
        // end-date input starts in the matching state.
        EndDate = _entity.EndDate is { } end ? EditorHelpers.ToDto(end) : null;
        IsActive = _entity.IsActive;
        // Rows follow SortOrder; OrderBy is stable, so items with equal SortOrder keep their
        // incoming order.
        Items = new ObservableCollection<RateItemRow>(
            items.OrderBy(i => i.SortOrder).Select(i => new RateItemRow(activities, canViewAmounts, i, basis)));
    }

    [RelayCommand]
    private void AddItem()
    {
        if (!CanManage) return;
        Items.Add(new RateItemRow(_activities, CanViewAmounts, null, _basis));
        // NoItems is computed from Items, so it must be raised by hand after every change to the
        // collection.
        OnPropertyChanged(nameof(NoItems));
    }

    [RelayCommand]
    private void RemoveItem(RateItemRow row)
    {
        if (row is null) return;
        Items.Remove(row);
        OnPropertyChanged(nameof(NoItems));
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Failures are reported through Error, which leaves the dialog open rather than throwing.
        if (!CanManage) { Error = Localizer.T("Rates_NoPermission"); return; }
        var name = EditorHelpers.Clean(Name);
        if (name is null) { Error = Localizer.T("Rates_ErrName"); return; }

        _entity.CaseId = _caseId;
        _entity.CaseMeasureId = _measureId;
        _entity.Name = name;
        _entity.CostBearerName = EditorHelpers.Clean(CostBearerName);
        // A blank currency falls back to "EUR"; the stored value is then passed to every row's
        // Build.
        _entity.Currency = string.IsNullOrWhiteSpace(Currency) ? "EUR" : Currency.Trim();
        _entity.StartDate = EditorHelpers.ToDate(StartDate);
        // With HasEndDate off, any date still held in EndDate is discarded.
        _entity.EndDate = HasEndDate ? EditorHelpers.ToDate(EndDate) : null;
        _entity.IsActive = IsActive;
        // The agreement is stored before its items, which are built with _entity.Id.
        await _store.RateAgreements.UpsertAsync(_entity);

        var kept = new HashSet<Guid>();
        var order = 0;
        foreach (var row in Items)
        {
            var item = row.Build(_entity.Id, _caseId, _entity.Currency);
            // Sort orders are renumbered from the current row order, so four rows with the second
            // removed are saved as 0, 1, 2.
            item.SortOrder = order++;
            kept.Add(item.Id);
            await _store.ServiceRateItems.UpsertAsync(item);
        }
        // Tariff items removed in the editor are deleted here.
        foreach (var removed in _originalItemIds.Where(id => !kept.Contains(id)))
            await _store.ServiceRateItems.DeleteAsync(removed);

        // Reached only after every write succeeds; an exception from the store skips this call and
        // the dialog stays open.
        RequestClose?.Invoke();
    }
}
