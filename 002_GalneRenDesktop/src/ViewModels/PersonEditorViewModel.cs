/*
 * View model behind a dialog that creates or edits one person of a case, together with that
 * person's phone numbers and email addresses. The constructor copies the entity, its contacts and
 * the case's households into backing fields, then sets the stored role with role defaults
 * suppressed. Change handlers keep dependent state in step: a role change drives the child flag,
 * the implied gender and which rows are visible; picking a household may switch to the household
 * address; postal code edits are rechecked against the current country. SaveAsync validates,
 * writes every field back onto the same entity, upserts it, then upserts kept contacts and deletes
 * dropped ones before raising RequestClose.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Editing / creating a Person.</summary>
public sealed partial class PersonEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly Guid _caseId;
    private readonly Person _entity;
    private readonly List<Household> _households;
    /// <summary>
    /// Ids of the contacts passed in; SaveContactsAsync deletes any of these that no longer appear
    /// among the kept rows.
    /// </summary>
    private readonly List<Guid> _originalPhoneIds;
    private readonly List<Guid> _originalEmailIds;
    /// <summary>
    /// The role before the latest change, so OnRoleIndexChanged knows whether to clear the child
    /// flag and which implied gender it may replace.
    /// </summary>
    private ParticipantRole _lastRole;

    [ObservableProperty]
    private bool _hasBirthDate;

    [ObservableProperty]
    private bool _hasDeathDate;

    [ObservableProperty]
    private bool _isChild;

    /// <summary>
    /// Indexes RoleChoices, not the ParticipantRole enum values; SelectedRole maps it back to a
    /// role.
    /// </summary>
    [ObservableProperty]
    private int _roleIndex;

    [ObservableProperty]
    private int _lineageIndex;

    [ObservableProperty]
    private bool _showLineage;

    /// <summary>
    /// Cast directly to and from PersonGender, so the order of GenderOptions must match the enum's
    /// numeric values; the marital-status and lineage indexes rely on the same rule.
    /// </summary>
    [ObservableProperty]
    private int _genderIndex;

    [ObservableProperty]
    private int _maritalStatusIndex;

    [ObservableProperty]
    private bool _showOrganization;

    [ObservableProperty]
    private bool _showMoreDetails;

    /// <summary>
    /// Index 0 is the "no household" entry; an index n above 0 stands for _households[n - 1].
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasHousehold))]
    [NotifyPropertyChangedFor(nameof(ShowOwnAddress))]
    private int _householdIndex;

    [ObservableProperty]
    private bool _postalCodeInvalid;

    /// <summary>The role options in the sub-selection's alphabetical order
    /// — the list and the radio groups share this single source.</summary>
    public static IReadOnlyList<ParticipantRole> RoleChoices =>
        PersonRoles.DisplayOrder(DomainLabels.Role);

    // Suppresses the role's defaults (child flag, implied gender) while set.
    private bool _suppressRoleDefault;

    [ObservableProperty]
    private string[] _householdNames;

    [ObservableProperty]
    private string _givenName;

    [ObservableProperty]
    private string _familyName;

    [ObservableProperty]
    private DateTimeOffset? _birthDate;

    [ObservableProperty]
    private DateTimeOffset? _deathDate;

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private string _birthPlace;

    [ObservableProperty]
    private string _nationality;

    [ObservableProperty]
    private string _healthInsurance;

    [ObservableProperty]
    private string _childBenefitNumber;

    [ObservableProperty]
    private string _organization;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOwnAddress))]
    private bool _useHouseholdAddress;

    [ObservableProperty]
    private string _street;

    [ObservableProperty]
    private string _houseNumber;

    [ObservableProperty]
    private string _postalCode;

    /// <summary>
    /// Not observable; only ApplyCountry changes it after the constructor, and postal-code
    /// validation reads it.
    /// </summary>
    private string _countryCode;

    [ObservableProperty]
    private int _postalCodeMaxLength;

    [ObservableProperty]
    private string _city;

    [ObservableProperty]
    private string _additionalLine;

    [ObservableProperty]
    private string _error;

    /// <summary>Index of a role within <see cref="RoleChoices"/>; -1 when absent.</summary>
    public static int IndexOfRole(ParticipantRole role)
    {
        // RoleChoices is expression-bodied, so each access calls PersonRoles.DisplayOrder again.
        for (var i = 0; i < RoleChoices.Count; i++)
        {
            if (RoleChoices[i] == role) return i;
        }
        return -1;
    }

    /// <summary>The form's role index uses the sub-selection order, where
    /// the role list's order — not the enum's — decides.</summary>
    public ParticipantRole SelectedRole => RoleChoices[Math.Clamp(RoleIndex, 0, RoleChoices.Count - 1)];

    /// <summary>Keeps the gender radio group in step with the role.</summary>
    private void ApplyImpliedGender(ParticipantRole? previous, ParticipantRole role)
    {
        var implied = PersonRoles.ImpliedGender(role);
        // The clamp keeps an out-of-range index from producing a gender that has no radio option.
        var current = (PersonGender)Math.Clamp(GenderIndex, 0, GenderOptions.Length - 1);
        var wasImplied = previous is { } p ? PersonRoles.ImpliedGender(p) : PersonGender.Unspecified;
        // A chosen gender is never overridden; a gender implied by the role
        // still follows it.
        if (implied != PersonGender.Unspecified)
        {
            // Example: the previous role implied gender X, the new one implies Y, and the radio
            // still shows X, so it moves to Y; had the user picked another gender instead, it
            // stays.
            if (current == PersonGender.Unspecified || current == wasImplied)
                GenderIndex = (int)implied;
        }
        else if (wasImplied != PersonGender.Unspecified && current == wasImplied)
        {
            // The new role implies nothing, so a gender that only came from the previous role is
            // reset; a gender the user picked stays.
            GenderIndex = (int)PersonGender.Unspecified;
        }
    }

    /// <summary>Re-reads the role-dependent rows after a role change.</summary>
    private void UpdateRoleDependentState()
    {
        ShowLineage = PersonRoles.SupportsLineage(SelectedRole);
        // The organization row also stays visible for other roles when text is already entered, so
        // existing data is not hidden.
        ShowOrganization = PersonRoles.IsNetworkRole(SelectedRole) || !string.IsNullOrWhiteSpace(Organization);
    }

    partial void OnRoleIndexChanged(int value)
    {
        OnPropertyChanged(nameof(SelectedRole));
        UpdateRoleDependentState();
        // _lastRole is updated before the suppression check, so even a suppressed change records
        // the role that the next change compares against.
        var previous = _lastRole;
        _lastRole = SelectedRole;
        if (_suppressRoleDefault) return;
        // Example: switching to Child sets IsChild and switching away from Child clears it;
        // between two other roles the flag stays as the user left it.
        if (SelectedRole == ParticipantRole.Child)
            IsChild = true;
        else if (previous == ParticipantRole.Child)
            IsChild = false;
        ApplyImpliedGender(previous, SelectedRole);
    }

    /// <summary>The household names as a combobox item list, preceded by the
    /// "no household" entry.</summary>
    private string[] BuildHouseholdNames() =>
        [Localizer.T("PersonEditor_NoHousehold"), .. _households.Select(h => h.DisplayName)];

    /// <summary>The dialog's header text.</summary>
    public string HeaderText { get; }

    /// <summary>The role radio options, in the sub-selection's alphabetical order.</summary>
    public string[] RoleOptions { get; }

    /// <summary>The gender radio options; the first is "nicht gewählt".</summary>
    public string[] GenderOptions { get; }

    /// <summary>The marital-status radio options.</summary>
    public string[] MaritalStatusOptions { get; }

    /// <summary>The lineage radio options.</summary>
    public string[] LineageOptions { get; }

    /// <summary>Shows the household create/edit sub-dialog; wired by the
    /// page host, which can also show dialogs. Returns once that dialog is
    /// closed.</summary>
    public Func<HouseholdEditorViewModel, Task>? ShowHouseholdEditor { get; set; }

    /// <summary>Editable telephone numbers, in display order.</summary>
    public ObservableCollection<PhoneEditRow> Phones { get; }

    /// <summary>Editable email addresses, in display order.</summary>
    public ObservableCollection<EmailEditRow> Emails { get; }

    /// <summary>True when a household (not the "no household" entry) is
    /// selected.</summary>
    public bool HasHousehold => HouseholdIndex > 0 && HouseholdIndex - 1 < _households.Count;

    /// <summary>True when the person's own address is entered (not the
    /// household's) and the entered fields need to be shown.</summary>
    public bool ShowOwnAddress => !HasHousehold || !UseHouseholdAddress;

    private bool OwnAddressIsEmpty()
    {
        return string.IsNullOrWhiteSpace(Street)
            && string.IsNullOrWhiteSpace(HouseNumber)
            && string.IsNullOrWhiteSpace(PostalCode)
            && string.IsNullOrWhiteSpace(City)
            && string.IsNullOrWhiteSpace(AdditionalLine);
    }

    partial void OnHouseholdIndexChanged(int oldValue, int newValue)
    {
        // Only the move from "no household" to a household with no own address typed switches to
        // the household address; switching between households leaves the flag unchanged.
        if (oldValue == 0 && newValue > 0 && OwnAddressIsEmpty()) UseHouseholdAddress = true;
    }

    /// <summary>Applies the address's country: German postal codes are
    /// limited to five characters, others to ten; the entered code is
    /// checked again.</summary>
    private void ApplyCountry(string? countryCode)
    {
        // A blank code falls back to "DE"; otherwise it is trimmed and upper-cased, so " at "
        // becomes "AT" with a maximum length of 10.
        _countryCode = string.IsNullOrWhiteSpace(countryCode)
            ? "DE"
            : countryCode.Trim().ToUpperInvariant();
        PostalCodeMaxLength = _countryCode == "DE" ? 5 : 10;
        // Changing the maximum length does not change text already entered, so the current code is
        // validated again.
        PostalCodeInvalid = !GalneRen.Core.Services.PostalCodes.IsValid(PostalCode, _countryCode);
    }

    partial void OnPostalCodeChanged(string value)
    {
        // Reads _countryCode, so the check follows whichever country ApplyCountry last applied.
        PostalCodeInvalid = !GalneRen.Core.Services.PostalCodes.IsValid(value, _countryCode);
    }

    /// <summary>Creates a new household; it is added to the editor's
    /// combobox and, if the person's own address was still empty, the
    /// person shares the household's address.</summary>
    [RelayCommand]
    private async Task NewHouseholdAsync()
    {
        var editor = new HouseholdEditorViewModel(_store, _caseId, null);
        // Without a wired host no dialog is shown, and the editor built above is discarded.
        if (ShowHouseholdEditor == null) return;
        await ShowHouseholdEditor(editor);
        var created = editor.Saved;
        // A null Saved means the household dialog closed without saving.
        if (created == null) return;
        // Removing any entry with the same Id first keeps the list free of duplicates.
        _households.RemoveAll(h => h.Id == created.Id);
        _households.Add(created);
        HouseholdNames = BuildHouseholdNames();
        // FindIndex returns the list position, so + 1 turns it into the combobox index.
        HouseholdIndex = _households.FindIndex(h => h.Id == created.Id) + 1;
        if (OwnAddressIsEmpty()) UseHouseholdAddress = true;
    }

    public PersonEditorViewModel(IDataStore store, Guid caseId, IReadOnlyList<Household> households,
        Person? existing, IReadOnlyList<PhoneContact> phones, IReadOnlyList<EmailContact> emails)
    {
        _store = store;
        _caseId = caseId;
        _entity = existing ?? new Person { CaseId = caseId };
        // Copied into a mutable list so NewHouseholdAsync can add households without touching the
        // caller's list.
        _households = households.ToList();
        _originalPhoneIds = phones.Select(p => p.Id).ToList();
        _originalEmailIds = emails.Select(e => e.Id).ToList();
        HeaderText = Localizer.T(existing is null ? "PersonEditor_New" : "PersonEditor_Edit");
        RoleOptions = RoleChoices.Select(r => DomainLabels.Role(r)).ToArray();
        GenderOptions = DomainLabels.Genders;
        MaritalStatusOptions = DomainLabels.MaritalStatuses;
        LineageOptions = DomainLabels.Lineages;
        // Rows follow the stored SortOrder, and each label enum becomes its radio index.
        Phones = new ObservableCollection<PhoneEditRow>(phones.OrderBy(p => p.SortOrder).Select(p =>
            new PhoneEditRow { Id = p.Id, LabelIndex = (int)p.Label, Number = p.RawNumber, IsPrimary = p.IsPrimary }));
        Emails = new ObservableCollection<EmailEditRow>(emails.OrderBy(e => e.SortOrder).Select(e =>
            new EmailEditRow { Id = e.Id, LabelIndex = (int)e.Label, Address = e.Address, IsPrimary = e.IsPrimary }));
        // Backing fields are set directly so change handlers such as OnHouseholdIndexChanged do
        // not run while the stored values are loaded.
        _householdNames = BuildHouseholdNames();
        // No household or an unknown HouseholdId makes FindIndex return -1, which becomes 0, the
        // "no household" entry.
        _householdIndex = _households.FindIndex(h => h.Id == _entity.HouseholdId) + 1;
        _givenName = _entity.GivenName ?? "";
        _familyName = _entity.FamilyName ?? "";
        _hasBirthDate = _entity.BirthDate is not null;
        _birthDate = _entity.BirthDate is { } birth ? EditorHelpers.ToDto(birth) : null;
        _hasDeathDate = _entity.DeathDate is not null;
        _deathDate = _entity.DeathDate is { } death ? EditorHelpers.ToDto(death) : null;
        _isActive = _entity.IsActive;
        _isChild = _entity.IsChild;
        _birthPlace = _entity.BirthPlace ?? "";
        _nationality = _entity.Nationality ?? "";
        _healthInsurance = _entity.HealthInsurance ?? "";
        _childBenefitNumber = _entity.ChildBenefitNumber ?? "";
        _organization = _entity.Organization ?? "";
        _useHouseholdAddress = _entity.UseHouseholdAddress;
        var address = _entity.PrimaryAddress;
        _street = address?.Street ?? "";
        _houseNumber = address?.HouseNumber ?? "";
        _postalCode = address?.PostalCode ?? "";
        _city = address?.City ?? "";
        _additionalLine = address?.AdditionalLine ?? "";
        _countryCode = "DE";
        _error = "";
        _genderIndex = (int)_entity.Gender;
        _maritalStatusIndex = (int)_entity.MaritalStatus;
        _lineageIndex = (int)_entity.Lineage;
        // The stored role is shown without applying its defaults over the stored flags.
        _suppressRoleDefault = true;
        // A role missing from RoleChoices falls back to index 0; with the flag set, the child flag
        // and gender keep their stored values.
        RoleIndex = Math.Max(0, IndexOfRole(_entity.Role));
        // When the index stays at 0, OnRoleIndexChanged does not fire, so the previous role and
        // the dependent rows are set here explicitly.
        _lastRole = SelectedRole;
        _suppressRoleDefault = false;
        UpdateRoleDependentState();
        // Runs last so the first postal-code check sees the loaded code and the stored country.
        ApplyCountry(address?.CountryCode);
    }

    /// <summary>Raised when the dialog should close.</summary>
    public event Action? RequestClose;

    [RelayCommand]
    private void AddPhone()
    {
        // The first row added to an empty list becomes the primary one.
        Phones.Add(new PhoneEditRow { IsPrimary = Phones.Count == 0 });
    }

    [RelayCommand]
    private void RemovePhone(PhoneEditRow? row)
    {
        if (row == null) return;
        Phones.Remove(row);
        // Removing the primary row promotes the new first row; removing any other row leaves the
        // primary flags unchanged.
        if (row.IsPrimary && Phones.Count > 0) Phones[0].IsPrimary = true;
    }

    [RelayCommand]
    private void MakePhonePrimary(PhoneEditRow? row)
    {
        if (row == null) return;
        // Compared by reference, so exactly the clicked row ends up primary.
        foreach (var p in Phones) p.IsPrimary = ReferenceEquals(p, row);
    }

    [RelayCommand]
    private void AddEmail()
    {
        // The first address added to an empty list becomes the primary one.
        Emails.Add(new EmailEditRow { IsPrimary = Emails.Count == 0 });
    }

    [RelayCommand]
    private void RemoveEmail(EmailEditRow? row)
    {
        if (row == null) return;
        Emails.Remove(row);
        // Same promotion rule as for phones.
        if (row.IsPrimary && Emails.Count > 0) Emails[0].IsPrimary = true;
    }

    [RelayCommand]
    private void MakeEmailPrimary(EmailEditRow? row)
    {
        if (row == null) return;
        foreach (var e in Emails) e.IsPrimary = ReferenceEquals(e, row);
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Validate.
        var selectedHousehold = HouseholdIndex >= 1 && HouseholdIndex - 1 < _households.Count
            ? _households[HouseholdIndex - 1]
            : null;
        // A blank family name falls back to the selected household's family name; with no
        // household it stays empty and fails the check below.
        var resolvedFamilyName = !string.IsNullOrWhiteSpace(FamilyName)
            ? FamilyName.Trim()
            : selectedHousehold?.FamilyName.Trim() ?? string.Empty;
        // A death date before the birth date is refused.
        if (HasBirthDate && HasDeathDate && DeathDate?.Date < BirthDate?.Date)
        {
            // Reached only when both dates are set; comparing just the dates ignores any time
            // part, and a null on either side makes the comparison false.
            Error = Localizer.T("PersonEditor_ErrDeathBeforeBirth");
            return;
        }
        if (string.IsNullOrWhiteSpace(resolvedFamilyName))
        {
            Error = Localizer.T("PersonEditor_ErrName");
            return;
        }
        Error = null;
        // Saving starts only after both checks passed; until then the entity is left untouched.
        var given = GivenName.Trim();
        _entity.GivenName = given;
        _entity.FamilyName = resolvedFamilyName;
        _entity.DisplayName = BuildDisplayName(given, resolvedFamilyName);
        // No household selected stores null, detaching the person from any household.
        _entity.HouseholdId = selectedHousehold?.Id;
        _entity.Role = SelectedRole;
        _entity.IsChild = IsChild;
        // An unchecked date is stored as null even if the picker still holds a value.
        _entity.BirthDate = HasBirthDate ? EditorHelpers.ToDate(BirthDate) : null;
        _entity.DeathDate = HasDeathDate ? EditorHelpers.ToDate(DeathDate) : null;
        _entity.IsActive = IsActive;
        _entity.UseHouseholdAddress = UseHouseholdAddress;
        _entity.Gender = (PersonGender)GenderIndex;
        _entity.MaritalStatus = (MaritalStatus)MaritalStatusIndex;
        _entity.Lineage = (FamilyLineage)LineageIndex;
        // Blank optional texts are stored as null, not as empty strings.
        _entity.BirthPlace = string.IsNullOrWhiteSpace(BirthPlace) ? null : BirthPlace.Trim();
        _entity.Nationality = string.IsNullOrWhiteSpace(Nationality) ? null : Nationality.Trim();
        _entity.HealthInsurance = string.IsNullOrWhiteSpace(HealthInsurance) ? null : HealthInsurance.Trim();
        _entity.ChildBenefitNumber = string.IsNullOrWhiteSpace(ChildBenefitNumber) ? null : ChildBenefitNumber.Trim();
        _entity.Organization = string.IsNullOrWhiteSpace(Organization)
            ? null : Organization.Trim();
        // The person's own address is only stored when not using the
        // household address and street, postal code and city are filled in.
        var line1 = string.Join(" ", new[] { Street.Trim(), HouseNumber.Trim() }.Where(s => s.Length > 0));
        // Example: street filled, house number blank, postal code and city filled gives an
        // address; an additional line alone does not count, and an incomplete address is dropped
        // by storing null.
        var hasOwnAddress = !UseHouseholdAddress && line1.Length > 0
                            && PostalCode.Trim().Length > 0 && City.Trim().Length > 0;
        _entity.PrimaryAddress = hasOwnAddress
            ? new Address
            {
                Street = Street.Trim(),
                HouseNumber = HouseNumber.Trim(),
                PostalCode = PostalCode.Trim(),
                City = City.Trim(),
                AdditionalLine = AdditionalLine.Trim(),
                CountryCode = _countryCode,
            }
            : null;
        // The person is written first because each contact stores _entity.Id as its PersonId.
        await _store.Persons.UpsertAsync(_entity);
        // A primary row whose value was left blank is not chosen, so that medium is saved without
        // a primary entry.
        await SaveContactsAsync(
            Phones.FirstOrDefault(p => p.IsPrimary && !string.IsNullOrWhiteSpace(p.Number)),
            Emails.FirstOrDefault(e => e.IsPrimary && !string.IsNullOrWhiteSpace(e.Address)));
        // Only reached after all writes finished; a failed validation returns early and keeps the
        // dialog open with Error set.
        RequestClose?.Invoke();
    }

    /// <summary>Writes the edited contacts (upsert all kept rows, delete the
    /// dropped ones). The primary detail for each medium is the first fully
    /// entered primary row in list order.</summary>
    private async Task SaveContactsAsync(PhoneEditRow? primaryPhone, EmailEditRow? primaryEmail)
    {
        // Rows with a blank number are not saved; if they came from the store, the delete loop
        // below removes them.
        var keptPhones = Phones.Where(p => !string.IsNullOrWhiteSpace(p.Number)).ToList();
        // SortOrder is renumbered from 0 in list order, closing gaps left by removed or blank
        // rows.
        var order = 0;
        foreach (var phone in keptPhones)
        {
            // The trimmed text is kept as the raw number, and a normalized form is derived from it
            // with "+49" passed as the default prefix.
            var number = phone.Number.Trim();
            await _store.PhoneContacts.UpsertAsync(new PhoneContact
            {
                Id = phone.Id,
                PersonId = _entity.Id,
                Label = (PhoneLabel)phone.LabelIndex,
                RawNumber = number,
                NormalizedNumber = ContactUri.NormalizePhone(number, "+49"),
                IsPrimary = ReferenceEquals(phone, primaryPhone),
                SortOrder = order++,
            });
        }
        // Deletes each original phone whose Id is no longer among the kept rows, including rows
        // the user blanked.
        foreach (var id in _originalPhoneIds.Where(id => keptPhones.All(p => p.Id != id)))
            await _store.PhoneContacts.DeleteAsync(id);

        var keptEmails = Emails.Where(e => !string.IsNullOrWhiteSpace(e.Address)).ToList();
        // Emails are numbered from 0 on their own, independent of the phones.
        order = 0;
        foreach (var email in keptEmails)
        {
            await _store.EmailContacts.UpsertAsync(new EmailContact
            {
                Id = email.Id,
                PersonId = _entity.Id,
                Label = (EmailLabel)email.LabelIndex,
                Address = email.Address.Trim(),
                IsPrimary = ReferenceEquals(email, primaryEmail),
                SortOrder = order++,
            });
        }
        // Same deletion rule as for phones, applied to the original email Ids.
        foreach (var id in _originalEmailIds.Where(id => keptEmails.All(e => e.Id != id)))
            await _store.EmailContacts.DeleteAsync(id);
    }

    private static string BuildDisplayName(string? given, string family)
    {
        // Blank parts are skipped, so an empty given name yields just the family name instead of a
        // leading space; "?" only appears when both are blank.
        var combined = string.Join(" ", new[] { given, family }.Where(s => !string.IsNullOrWhiteSpace(s)));
        return combined.Length > 0 ? combined : "?";
    }
}
