/*
 * Backs the dialog that edits the invoice issuer details kept in the workspace settings. LoadAsync
 * copies the settings into observable string fields, filling in defaults for missing values, and
 * the change hooks update the validation flags and the invoice number preview as the user edits.
 * SaveAsync reads the settings again and returns early if issuer editing is not allowed, the email
 * is flagged invalid or the address check fails; otherwise it writes back trimmed values, asks the
 * shared AppState to reload and raises RequestClose. Cancel raises RequestClose without saving.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.App.Services;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Billing;
using GalneRen.Desktop.Localization;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Editor für den Rechnungssteller (Angaben auf der Rechnung).</summary>
public sealed partial class InvoiceIssuerViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;

    public InvoiceIssuerViewModel(IDataStore store)
    {
        _store = store;
        // One localized label for each EInvoiceTaxMode value, in Enum.GetValues order; load and
        // save convert between a list index and the enum's integer value directly.
        TaxModes = System.Linq.Enumerable.ToArray(
            System.Linq.Enumerable.Select(Enum.GetValues<EInvoiceTaxMode>(), m => Localizer.T("EI_TaxMode_" + m)));
    }

    public event Action? RequestClose;

    public string[] TaxModes { get; }

    public bool TaxModeEditable => !TaxModeManaged;

    public async Task LoadAsync()
    {
        WorkspaceSettings s = await _store.GetSettingsAsync();
        Name = s.ProviderName ?? "";
        ContactName = s.InvoiceContactName ?? s.ProfessionalName ?? "";
        Street = s.InvoiceAddress?.Street ?? "";
        HouseNumber = s.InvoiceAddress?.HouseNumber ?? "";
        // ApplyCountry runs before PostalCode is assigned so that _countryCode is already set when
        // OnPostalCodeChanged validates the new postal code.
        ApplyCountry(s.InvoiceAddress?.CountryCode);
        PostalCode = s.InvoiceAddress?.PostalCode ?? "";
        City = s.InvoiceAddress?.City ?? "";
        Phone = s.InvoicePhone ?? "";
        Email = s.InvoiceEmail ?? "";
        TaxNumber = s.InvoiceTaxNumber ?? "";
        VatId = s.InvoiceVatId ?? "";
        Iban = s.InvoiceIban ?? "";
        Bic = s.InvoiceBic ?? "";
        AccountHolder = s.InvoiceAccountHolder ?? "";
        TaxModeManaged = ManagedBillingBasis.TaxModeManaged(s);
        // Clamping keeps the index inside the label list, e.g. an integer value of 7 with three
        // modes selects index 2.
        TaxModeIndex = Math.Clamp((int)ManagedBillingBasis.EffectiveTaxMode(s), 0, TaxModes.Length - 1);
        NumberPrefix = string.IsNullOrWhiteSpace(s.InvoiceNumberPrefix) ? "RE-{yyyy}-" : s.InvoiceNumberPrefix;
        // A stored next number of 0 or below is shown as "1" and negative payment days as "0";
        // invariant culture keeps the digits parseable by SaveAsync.
        NextNumber = Math.Max(1, s.InvoiceNextNumber).ToString(System.Globalization.CultureInfo.InvariantCulture);
        PaymentDays = Math.Max(0, s.InvoicePaymentDays).ToString(System.Globalization.CultureInfo.InvariantCulture);
        UpdatePreview();
    }

    private void ApplyCountry(string? countryCode)
    {
        // A blank code falls back to "DE", and " at " becomes "AT"; DE postal codes allow 5
        // characters, all other countries allow 10.
        _countryCode = string.IsNullOrWhiteSpace(countryCode) ? "DE" : countryCode.Trim().ToUpperInvariant();
        PostalCodeMaxLength = _countryCode == "DE" ? 5 : 10;
        PostalCodeInvalid = !PostalCodes.IsValid(PostalCode, _countryCode);
    }

    [ObservableProperty] private string _name = "";
    [ObservableProperty] private string _contactName = "";
    [ObservableProperty] private string _street = "";
    [ObservableProperty] private string _houseNumber = "";
    [ObservableProperty] private string _postalCode = "";
    [ObservableProperty] private string _city = "";
    [ObservableProperty] private string _phone = "";
    [ObservableProperty] private string _email = "";
    [ObservableProperty] private string _taxNumber = "";
    [ObservableProperty] private string _vatId = "";
    [ObservableProperty] private string _iban = "";
    [ObservableProperty] private string _bic = "";
    [ObservableProperty] private string _accountHolder = "";
    [ObservableProperty] private int _taxModeIndex;

    [ObservableProperty] private string _numberPrefix = "RE-{yyyy}-";
    [ObservableProperty] private string _nextNumber = "1";
    [ObservableProperty] private string _paymentDays = "30";
    [ObservableProperty] private string _numberPreview = "";

    [ObservableProperty] private bool _ibanInvalid;

    /// <summary>
    /// A blank IBAN is not flagged, so the field may be left empty.
    /// </summary>
    partial void OnIbanChanged(string value) =>
        IbanInvalid = !string.IsNullOrWhiteSpace(value) && !XRechnung.IsValidIban(value);

    [ObservableProperty] private bool _emailInvalid;

    partial void OnEmailChanged(string value) =>
        EmailInvalid = !string.IsNullOrWhiteSpace(value) && !XRechnung.IsValidEmail(value);

    [ObservableProperty] private bool _postalCodeInvalid;
    [ObservableProperty] private string _addressError = "";

    [ObservableProperty] private bool _taxModeManaged;
    [ObservableProperty] private int _postalCodeMaxLength = 5;

    private string _countryCode = "DE";

    partial void OnPostalCodeChanged(string value) =>
        PostalCodeInvalid = !PostalCodes.IsValid(value, _countryCode);

    partial void OnNumberPrefixChanged(string value) => UpdatePreview();

    partial void OnNextNumberChanged(string value) => UpdatePreview();

    partial void OnTaxModeManagedChanged(bool value) => OnPropertyChanged(nameof(TaxModeEditable));

    private void UpdatePreview()
    {
        // Unparsable text such as "abc" previews as number 1; today's date is passed to
        // InvoiceNumbering.Format together with the prefix.
        int next = int.TryParse(NextNumber, out int n) ? n : 1;
        NumberPreview = string.Format(
            Localizer.T("EI_NumberPreviewFormat"),
            InvoiceNumbering.Format(NumberPrefix, next, DateOnly.FromDateTime(DateTime.Today)));
    }

    [RelayCommand]
    private Task Save() => SaveAsync();

    public async Task SaveAsync()
    {
        // Editing permission is resolved from freshly loaded settings, and a refusal returns
        // without closing the dialog or showing a message.
        if (!InvoiceIssuerSync.Resolve(await _store.GetSettingsAsync()).IssuerEditable) return;
        if (EmailInvalid) return;
        AddressIssue address = AddressRules.Check(Street, HouseNumber, PostalCode, City, _countryCode);
        // An address problem is shown through its localized message key and the dialog stays open.
        if (address != AddressIssue.None)
        {
            AddressError = Localizer.T(AddressRules.MessageKey(address));
            return;
        }
        AddressError = "";
        WorkspaceSettings s = await _store.GetSettingsAsync();
        s.ProviderName = Trim(Name);
        s.InvoiceContactName = Trim(ContactName);
        s.InvoiceAddress = new Address
        {
            Street = Trim(Street),
            HouseNumber = Trim(HouseNumber),
            PostalCode = Trim(PostalCode),
            City = Trim(City),
            CountryCode = _countryCode
        };
        s.InvoicePhone = Trim(Phone);
        s.InvoiceEmail = Trim(Email);
        s.InvoiceTaxNumber = Trim(TaxNumber);
        s.InvoiceVatId = Trim(VatId);
        // A blank IBAN is stored as null, any other value in its normalized form.
        s.InvoiceIban = string.IsNullOrWhiteSpace(Iban) ? null : XRechnung.NormalizeIban(Iban);
        s.InvoiceBic = Trim(Bic)?.ToUpperInvariant();
        s.InvoiceAccountHolder = Trim(AccountHolder);
        // The managed check uses the stored settings, not the TaxModeManaged field, so a managed
        // tax mode is never overwritten from the dialog.
        if (!ManagedBillingBasis.TaxModeManaged(s))
            s.InvoiceTaxMode = Math.Clamp(TaxModeIndex, 0, TaxModes.Length - 1);
        s.InvoiceNumberPrefix = Trim(NumberPrefix);
        // Worked values: "0" or "x" store 1; for payment days "400" stores 365, "-5" or "" store
        // 30.
        s.InvoiceNextNumber = int.TryParse(NextNumber, out int next) && next > 0 ? next : 1;
        s.InvoicePaymentDays = int.TryParse(PaymentDays, out int days) && days >= 0 ? Math.Min(days, 365) : 30;
        await _store.SaveSettingsAsync(s);
        // Dem Rest der App sagen, dass die neuen Angaben gelten.
        if (App.Services?.GetService(typeof(AppState)) is AppState appState)
            await appState.ReloadSettingsAsync();
        // The dialog closes only after the save and the AppState reload have finished.
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    /// <summary>
    /// Blank input becomes null so cleared fields are stored as null; LoadAsync turns null back
    /// into "".
    /// </summary>
    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
