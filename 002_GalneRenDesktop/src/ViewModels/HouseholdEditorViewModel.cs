/*
 * Backs a dialog that creates a household for one case or edits an existing one. The constructor
 * copies the existing name, notes and default address into bindable fields, and the country code
 * sets the postal-code cap and validity flag. SaveAsync validates, writes the values into a
 * household, upserts it, exposes it as Saved and raises RequestClose.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class HouseholdEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly Guid _caseId;
    private readonly Household? _existing;
    public HouseholdEditorViewModel(IDataStore store, Guid caseId, Household? existing)
    {
        _store = store; _caseId = caseId; _existing = existing;
        HeaderText = existing == null ? Localizer.T("Household_New") : Localizer.T("Household_Edit");
        DisplayName = existing?.DisplayName ?? "";
        Notes = existing?.Notes ?? "";
        var a = existing?.DefaultAddress;
        // ApplyCountry runs before PostalCode is assigned, so the change handler validates against
        // the right country; an empty or missing postal code raises no change and keeps the flag
        // ApplyCountry computed.
        ApplyCountry(a?.CountryCode);
        Street = a?.Street ?? ""; HouseNumber = a?.HouseNumber ?? ""; PostalCode = a?.PostalCode ?? "";
        City = a?.City ?? ""; AdditionalLine = a?.AdditionalLine ?? "";
    }
    public string HeaderText { get; }
    /// <summary>
    /// Stays null until SaveAsync completes an upsert, so after RequestClose a caller can tell a
    /// save from a cancel.
    /// </summary>
    public Household? Saved { get; private set; }

    private string _countryCode = "DE";
    [ObservableProperty] private string _displayName = "";
    [ObservableProperty] private string _street = "";
    [ObservableProperty] private string _houseNumber = "";
    [ObservableProperty] private string _postalCode = "";
    [ObservableProperty] private string _city = "";
    [ObservableProperty] private string _additionalLine = "";
    [ObservableProperty] private string _notes = "";
    [ObservableProperty] private string _error = "";

    // Length cap and postal-code validity, both per the chosen country: five characters for DE, ten otherwise.
    [ObservableProperty] private bool _postalCodeInvalid;
    [ObservableProperty] private int _postalCodeMaxLength = 5;

    /// <summary>Normalises the country code, falling back to DE when none is set.</summary>
    private void ApplyCountry(string? countryCode)
    {
        // Example: " at " becomes "AT" with a cap of ten; null or blank becomes "DE" with a cap of
        // five.
        _countryCode = string.IsNullOrWhiteSpace(countryCode) ? "DE" : countryCode.Trim().ToUpperInvariant();
        PostalCodeMaxLength = _countryCode == "DE" ? 5 : 10;
        PostalCodeInvalid = !PostalCodes.IsValid(PostalCode, _countryCode);
    }

    /// <remarks>Revalidates the postal code against the chosen country.</remarks>
    partial void OnPostalCodeChanged(string value) => PostalCodeInvalid = !PostalCodes.IsValid(value, _countryCode);

    public event Action? RequestClose;
    [RelayCommand] private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Each failed check sets Error and returns, so nothing is stored and the dialog stays
        // open.
        if (string.IsNullOrWhiteSpace(DisplayName)) { Error = Localizer.T("Household_NameError"); return; }
        var issue = AddressRules.Check(Street, HouseNumber, PostalCode, City, _countryCode);
        if (issue != AddressIssue.None) { Error = Localizer.T(AddressRules.MessageKey(issue)); return; }
        // A new household lands after the existing ones, and an edit keeps its own position.
        int sort = _existing?.SortOrder ?? (await _store.GetHouseholdsForCaseAsync(_caseId)).Count;
        // When editing, the fields are written into the passed-in instance itself, so the caller's
        // object changes even if the upsert later fails.
        var h = _existing ?? new Household { CaseId = _caseId };
        h.DisplayName = DisplayName.Trim(); h.Notes = EditorHelpers.Clean(Notes); h.SortOrder = sort;
        var addr = new Address { Street = EditorHelpers.Clean(Street), HouseNumber = EditorHelpers.Clean(HouseNumber),
            PostalCode = EditorHelpers.Clean(PostalCode), City = EditorHelpers.Clean(City), AdditionalLine = EditorHelpers.Clean(AdditionalLine), CountryCode = _countryCode };
        // An address reporting IsEmpty is dropped, so the household stores null rather than a
        // blank address.
        h.DefaultAddress = addr.IsEmpty ? null : addr;
        // Saved is set and the dialog closed only after the upsert completes; a thrown exception
        // skips both.
        await _store.Households.UpsertAsync(h);
        Saved = h;
        RequestClose?.Invoke();
    }
}
