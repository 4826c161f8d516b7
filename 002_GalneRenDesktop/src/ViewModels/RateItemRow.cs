/*
 * Presents one ServiceRateItem, either an existing one or a new one, as editable text and index
 * fields for a list row. The constructor copies the entity's values into those fields, formatting
 * numbers with the current culture. Build parses the fields back into the same entity instance and
 * fills in defaults for blank or invalid input. For new rows that have a billing basis, the basis
 * defaults are applied first. Later unit changes can then propose the basis price for the new
 * unit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Billing;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Eine editierbare Zeile der Positionsliste (EditableRowList-Pattern:
/// Stabilitaetsanker = Id; Anzeigewerte live). Build() erzeugt aus der Zeile eine
/// tracked Entitaet mit den Agreement-Bindings.</summary>
public sealed partial class RateItemRow : ObservableObject
{
    private readonly List<ActivityType> _activities;
    private readonly ServiceRateItem _entity;
    private readonly BillingBasis? _basis;

    public RateItemRow(
        List<ActivityType> activities,
        bool canViewAmounts,
        ServiceRateItem? item,
        BillingBasis? basis = null)
    {
        _activities = activities;
        CanViewAmounts = canViewAmounts;
        _entity = item ?? new ServiceRateItem();
        // A basis is kept only for new items, so existing items never get price suggestions.
        if (item is null && basis is not null)
        {
            basis.ApplyDefaultsTo(_entity);
            _basis = basis;
        }

        // Position 0 means "any activity", so every activity sits one index higher than in the
        // list.
        ActivityOptions = new[] { Localizer.T("Rates_ItemActivityAny") }
            .Concat(activities.Select(DomainLabels.Activity))
            .ToArray();

        _name = _entity.Name;
        // If the id is not found, FindIndex gives -1, which becomes 0 ("any"). An id at list
        // position 2 becomes index 3.
        _activityIndex = _entity.ActivityTypeId is { } aid
            ? Math.Max(0, activities.FindIndex(a => a.Id == aid) + 1)
            : 0;
        // The index is the enum's numeric value, and Build casts it back the same way.
        _unitIndex = (int)_entity.BillingUnit;
        _unitPrice = _entity.UnitPrice?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "";
        _roundingIndex = (int)_entity.RoundingRule;
        _incrementMinutes = _entity.IncrementMinutes.ToString();
        _minUnits = _entity.MinimumUnits?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "";
        _maxUnits = _entity.MaximumUnits?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "";
        _isBillable = _entity.IsBillable;
    }

    public Guid Id => _entity.Id;
    public bool CanViewAmounts { get; }

    public bool HasBasisDefaults => _basis is not null;

    public string[] ActivityOptions { get; }
    public string[] Units { get; } = DomainLabels.BillingUnits;
    public string[] Roundings { get; } = DomainLabels.RoundingRules;

    [ObservableProperty] private string _name = "";
    [ObservableProperty] private int _activityIndex;
    [ObservableProperty] private int _unitIndex;
    [ObservableProperty] private string _unitPrice = "";
    [ObservableProperty] private int _roundingIndex;
    [ObservableProperty] private string _incrementMinutes = "15";
    [ObservableProperty] private string _minUnits = "";
    [ObservableProperty] private string _maxUnits = "";
    [ObservableProperty] private bool _isBillable = true;

    partial void OnUnitIndexChanged(int oldValue, int newValue)
    {
        // Nur mit Basis-Vorgaben: Preis der neuen Einheit vorschlagen, solange der
        // Preis leer oder noch der der alten Einheit ist.
        if (_basis is null
            || !Enum.IsDefined(typeof(BillingUnit), oldValue)
            || !Enum.IsDefined(typeof(BillingUnit), newValue))
        {
            return;
        }

        // Example: the basis prices the old unit at 200 and the field still reads 200, so it
        // switches to the new unit's basis price. A price typed as 180 stays. An empty field is
        // always refilled, and it becomes empty if the new unit has no basis price.
        var oldPrice = _basis.PriceFor((BillingUnit)oldValue);
        var currentPrice = ParseDecimal(UnitPrice);
        if (currentPrice is null || currentPrice == oldPrice)
        {
            UnitPrice = _basis.PriceFor((BillingUnit)newValue)?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "";
        }
    }

    /// <summary>
    /// Index 0 or an index past the list yields null, meaning no activity restriction.
    /// </summary>
    private Guid? SelectedActivityId =>
        ActivityIndex > 0 && ActivityIndex - 1 < _activities.Count
            ? _activities[ActivityIndex - 1].Id : null;

    /// <summary>
    /// Mutates and returns the row's own entity, so repeated calls update the same tracked object
    /// and always mark it active.
    /// </summary>
    public ServiceRateItem Build(Guid agreementId, Guid caseId, string currency)
    {
        _entity.RateAgreementId = agreementId;
        _entity.CaseId = caseId;
        // A blank name is replaced by the localized default name.
        _entity.Name = string.IsNullOrWhiteSpace(Name) ? Localizer.T("Rates_ItemName") : Name.Trim();
        _entity.ActivityTypeId = SelectedActivityId;
        _entity.BillingUnit = (BillingUnit)UnitIndex;
        _entity.UnitPrice = ParseDecimal(UnitPrice);
        _entity.Currency = currency;
        _entity.RoundingRule = (RoundingRuleKind)RoundingIndex;
        // Text that is not a number, and values of zero or less, fall back to 15 minutes.
        _entity.IncrementMinutes = int.TryParse(IncrementMinutes, out var inc) && inc > 0 ? inc : 15;
        _entity.MinimumUnits = ParseDecimal(MinUnits);
        _entity.MaximumUnits = ParseDecimal(MaxUnits);
        _entity.IsBillable = IsBillable;
        _entity.IsActive = true;
        return _entity;
    }

    /// <summary>
    /// Parsing uses the current culture, matching the constructor's formatting. Empty or unparsable
    /// text gives null, which clears the value.
    /// </summary>
    private static decimal? ParseDecimal(string value) =>
        decimal.TryParse(value, System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.CurrentCulture, out var d) ? d : null;
}
