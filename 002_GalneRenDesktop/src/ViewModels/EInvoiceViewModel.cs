/*
 * Turns a report's invoice draft into an XRechnung e-invoice, one recipient at a time, and exports
 * it as XML or as a ZUGFeRD PDF. LoadAsync reads the settings, the case and the institutions,
 * builds the recipient list, fills the buyer fields from the selected recipient and only then sets
 * the ready flag. Until that flag is set, the change handlers do nothing. Edits of the number,
 * Leitweg-ID, buyer name, postal code or city call Revalidate, which builds the invoice from the
 * form and refreshes the issues and totals. While editing, invoice numbers are only suggested
 * through the number session. ExportAsync re-reads the settings, refuses to write while there are
 * issues, writes the file, and only then commits the number and stores the new counter.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Billing;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;
using GalneRen.Infrastructure.Export.Rendering;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// E-Rechnung (XRechnung) aus dem Berichtsentwurf: Käufer, Seriennummer, Leitweg-ID, Fälligkeit
/// und eigene Überschreibungen, prüfung vor dem Speichern.
/// </summary>
public sealed partial class EInvoiceViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly InvoiceDraft _draft;
    private readonly Guid _caseId;
    private readonly ReportPeriod _period;
    private readonly GalneRen.Desktop.Services.ILeitwegIdStore _leitweg;
    /// <summary>
    /// Assigned in LoadAsync. ApplyRecipient still reads it with a null-conditional, so it does not
    /// depend on this assignment having happened.
    /// </summary>
    private Case _case = null!;
    private WorkspaceSettings _settings = new();
    private InvoiceIssuer _issuer = new();
    /// <summary>
    /// Placeholder until ApplyIssuer runs: not configured and from the local source, so no number
    /// prefix or counter is available yet.
    /// </summary>
    private InvoiceIssuerResolution _resolution = new(InvoiceIssuerStatus.NotConfigured, InvoiceIssuerSource.Local, null);
    /// <summary>
    /// The lines of the current selection. Build puts exactly this list into the invoice, so it
    /// must follow every recipient change.
    /// </summary>
    private IReadOnlyList<EInvoiceLine> _lines = [];
    private IReadOnlyList<EInvoiceRecipient> _recipients = [];
    /// <summary>
    /// Tracks suggested and committed numbers per recipient key, which is the selected index, for
    /// as long as this dialog lives.
    /// </summary>
    private readonly InvoiceNumberSession _numbers = new();
    private IReadOnlyList<InstitutionReference> _institutions = [];
    /// <summary>
    /// Set only at the end of LoadAsync. Until then, Revalidate and the change handlers return, so
    /// the many property sets during loading never build an invoice from a half-filled form.
    /// </summary>
    private bool _ready;

    public ObservableCollection<string> RecipientNames { get; } = [];

    /// <summary>
    /// -1 means nothing is selected, and CurrentRecipient then yields null.
    /// </summary>
    [ObservableProperty] private int _selectedRecipientIndex = -1;

    public ObservableCollection<EInvoiceLineRow> Lines { get; } = [];
    public ObservableCollection<string> Issues { get; } = [];

    [ObservableProperty] private System.String _invoiceNumber = "";
    [ObservableProperty] private System.String _buyerReference = "";
    [ObservableProperty] private System.String _buyerName = "";
    [ObservableProperty] private System.String _buyerStreet = "";
    [ObservableProperty] private System.String _buyerPostalCode = "";
    /// <summary>Höchstlänge der Postleitzahl nach dem Land des Käufers.</summary>
    [ObservableProperty] private int _buyerPostalCodeMaxLength = 5;
    /// <summary>
    /// Not observable. Only ApplyRecipient sets it, from the matched institution's country code,
    /// and Build copies it into the buyer party.
    /// </summary>
    private string _buyerCountry = "DE";
    [ObservableProperty] private System.String _buyerCity = "";
    [ObservableProperty] private System.String _buyerEmail = "";
    [ObservableProperty] private System.String _note = "";
    [ObservableProperty] private System.String _periodText = "";
    [ObservableProperty] private System.String _totalText = "";
    [ObservableProperty] private System.String _sellerSummary = "";
    [ObservableProperty] private System.String _status = "";
    [ObservableProperty] private bool _hasMultipleRecipients;
    [ObservableProperty] private System.DateTimeOffset? _issueDate;
    [ObservableProperty] private System.DateTimeOffset? _dueDate;
    [ObservableProperty] private bool _hasIssues;
    [ObservableProperty] private bool _leitwegLooksWrong;
    /// <summary>Aussteller darf von hier aus bearbeitet werden.</summary>
    [ObservableProperty] private bool _issuerEditable = true;
    [ObservableProperty] private bool _issuerAvailable = true;

    /// <summary>Schlüssel für Rückfrage und Vergabe: der ausgewählte Empfänger als solcher, nicht sein Name.</summary>
    private string RecipientKey => SelectedRecipientIndex.ToString(CultureInfo.InvariantCulture);

    /// <summary>Die Nummer wird nicht von Hand geführt, sondern bei Ausstellung aus dem Nummernkreis vergeben.</summary>
    public bool NumberReadOnly => !IssuerEditable;

    public event Action? RequestClose;

    public EInvoiceViewModel(IDataStore store, IClock clock, InvoiceDraft draft, Guid caseId,
        ReportPeriod period, GalneRen.Desktop.Services.ILeitwegIdStore leitweg)
    {
        _store = store; _clock = clock; _draft = draft; _caseId = caseId; _period = period; _leitweg = leitweg;
    }

    /// <summary>Anzeigetext, wenn nicht ausgestellt werden kann.</summary>
    public static string IssuerUnavailableKey(InvoiceIssuerStatus status) => status switch
    {
        InvoiceIssuerStatus.PermissionRequired => "EI_PermissionRequired",
        _ => "EI_IssuerNotConfigured",
    };

    /// <summary>Aussteller aus den Einstellungen.</summary>
    private void ApplyIssuer()
    {
        // Status, editability, availability, the issuer and the number settings all come from this
        // one resolution of the workspace settings.
        InvoiceIssuerResolution resolution = GalneRen.Sync.Client.InvoiceIssuerSync.Resolve(_settings);
        _resolution = resolution;
        IssuerEditable = resolution.IssuerEditable;
        IssuerAvailable = resolution.CanCreate;
        // An empty issuer when none is resolved, so that Build and the seller summary never see
        // null.
        _issuer = resolution.Issuer ?? new InvoiceIssuer();
        if (!resolution.CanCreate)
        {
            // The status text is only overwritten when issuing is impossible; otherwise any
            // earlier message stays.
            Status = Localizer.T(IssuerUnavailableKey(resolution.Status));
        }
    }

    public async Task LoadAsync()
    {
        _settings = await _store.GetSettingsAsync();
        ApplyIssuer();

        Case? caseValue = await _store.Cases.GetAsync(_caseId);
        _case = caseValue!;

        BuyerName = _case.ResponsibleAuthority ?? "";
        // The issue date is today at midnight, and the due date is today plus 30 days: an issue on
        // day D gives a due date on D+30.
        IssueDate = new DateTimeOffset(_clock.Today.ToDateTime(default));
        DueDate = new DateTimeOffset(_clock.Today.AddDays(30).ToDateTime(default));
        CultureInfo culture = CultureInfo.CurrentCulture;
        PeriodText = $"{_period.Start.ToString("d", culture)} – {_period.End.ToString("d", culture)}";

        IReadOnlyList<InstitutionReference> institutions = await _store.Institutions.AllAsync();
        _institutions = institutions;
        // With draft recipients, there is one entry per recipient, each with only its billable
        // lines. Otherwise there is a single entry named after the responsible authority. Either
        // way the list has at least one entry, which the next line relies on.
        _recipients = _draft.Recipients is { Count: > 0 } recipients ? RecipientsOf(recipients, _draft.Currency) : [new EInvoiceRecipient(_case.ResponsibleAuthority ?? "", LinesOf(_draft.Lines), _draft.Currency, _draft.MixedCurrencies)];
        _lines = _recipients[0].Lines;
        RecipientNames.Clear();
        foreach (EInvoiceRecipient recipient in _recipients) { RecipientNames.Add(recipient.Name); }
        HasMultipleRecipients = _recipients.Count > 1;
        // Runs before the ready flag is set, so its buyer and number assignments trigger no
        // validation. The index is normally still -1 here, so the case authority is used as the
        // name only when there is a single recipient.
        ApplyRecipient();
        Lines.Clear();
        // Currency falls back from recipient to draft to EUR, the same order Build uses, so the
        // rows and the totals agree.
        string currency = CurrentRecipient?.Currency ?? _draft.Currency ?? "EUR";
        foreach (EInvoiceLine line in _lines)
        {
            // For example, in an en-US culture, quantity 1.5 shows as "1.5" plus the localized
            // unit, unit price 12.5 as "12.50", and amount 1234.5 as "1,234.50", each followed by
            // the currency.
            Lines.Add(new EInvoiceLineRow(
                line.Name,
                line.Quantity.ToString("0.##", culture) + " " + Localizer.T("EI_Unit_" + line.UnitCode),
                line.UnitPrice.ToString("0.00##", culture) + " " + currency,
                line.NetAmount.ToString("N2", culture) + " " + currency));
        }
        _ready = true;
        // First validation, now that the form is complete.
        Revalidate();
    }

    /// <summary>Die Empfänger aus den Kostenträger-Bausteinen des Entwurfs, je mit ihren abrechenbaren Positionen.</summary>
    private static IReadOnlyList<EInvoiceRecipient> RecipientsOf(IEnumerable<InvoiceDraftRecipient> recipients, string currency) =>
        recipients.Select(r => new EInvoiceRecipient(r.RecipientName, LinesOf(r.Lines), r.Currency ?? currency, r.MixedCurrencies)).ToList();

    /// <summary>Die abrechenbaren Positionen des Entwurfs als Rechnungspositionen: Menge in der Einheit des Satzes, Einzelpreis, Betrag des Berichts als Vergleich.</summary>
    private static IReadOnlyList<EInvoiceLine> LinesOf(IEnumerable<InvoiceDraftLine> lines) =>
        lines.Where(l => l.IsBillable)
            .Select(l => new EInvoiceLine(l.Label, l.Units, UnitCode(l.Unit), l.UnitPrice ?? 0m, l.RateItemName, l.Amount))
            .ToList();

    /// <summary>Einheitencode der E-Rechnung: HUR Stunde, MIN Minute, KMT Kilometer, LS Pauschale, C62 Einheit.</summary>
    private static string UnitCode(BillingUnit unit) => unit switch
    {
        BillingUnit.Minute => "MIN",
        BillingUnit.Hour => "HUR",
        BillingUnit.Kilometer => "KMT",
        BillingUnit.Fixed => "LS",
        _ => "C62",
    };

    /// <summary>
    /// Die Rechnung aus dem Formular: Aussteller, Käufer und Positionen des gewählten Empfängers,
    /// Leistungszeitraum, Fälligkeit mit Zahlungsziel, Steuerart und Bankverbindung.
    /// </summary>
    private EInvoice Build()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        EInvoiceRecipient? recipient = CurrentRecipient;
        // Only the date part of the picker value counts. Without a due date, both DueDate and the
        // payment terms stay null.
        DateOnly? due = DueDate is { } dueDate ? DateOnly.FromDateTime(dueDate.Date) : null;
        // For a total period, the service period is omitted. The buyer's email serves as both
        // endpoint and email, and only the lines of the current selection are billed.
        return new EInvoice
        {
            InvoiceNumber = InvoiceNumber.Trim(),
            IssueDate = CurrentIssueDate,
            DueDate = due,
            PeriodStart = _period.IsTotal ? null : _period.Start,
            PeriodEnd = _period.IsTotal ? null : _period.End,
            Currency = recipient?.Currency ?? _draft.Currency ?? "EUR",
            BuyerReference = EditorHelpers.Clean(BuyerReference),
            BuyerEndpoint = EditorHelpers.Clean(BuyerEmail),
            Seller = _issuer.ToSellerParty(_settings.ProfessionalName),
            Buyer = new EInvoiceParty
            {
                Name = BuyerName.Trim(),
                Street = EditorHelpers.Clean(BuyerStreet),
                PostalCode = EditorHelpers.Clean(BuyerPostalCode),
                City = EditorHelpers.Clean(BuyerCity),
                CountryCode = _buyerCountry,
                Email = EditorHelpers.Clean(BuyerEmail),
            },
            Lines = _lines,
            TaxMode = ManagedBillingBasis.EffectiveTaxMode(_settings),
            Iban = _issuer.Iban,
            Bic = _issuer.Bic,
            AccountHolder = _issuer.AccountHolder,
            PaymentTerms = due is { } d ? string.Format(culture, Localizer.T("EI_PaymentTermsFormat"), d.ToString("d", culture)) : null,
            Note = EditorHelpers.Clean(Note),
            MixedCurrencies = recipient?.MixedCurrencies ?? _draft.MixedCurrencies,
        };
    }

    /// <summary>Empfänger nach aktueller Auswahl.</summary>
    private EInvoiceRecipient? CurrentRecipient =>
        SelectedRecipientIndex >= 0 && SelectedRecipientIndex < _recipients.Count ? _recipients[SelectedRecipientIndex] : null;

    private void ApplyRecipient()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        EInvoiceRecipient? recipient = CurrentRecipient;
        // Selected recipient's name first. Without a selection, the case authority is used only
        // when there are at most one recipient, so with several recipients the name stays empty
        // until one is chosen.
        BuyerName = recipient?.Name ?? (_recipients.Count <= 1 ? _case?.ResponsibleAuthority : null) ?? "";
        // The first institution whose trimmed name equals the trimmed buyer name, ignoring case. A
        // blank buyer name matches nothing and clears all address fields.
        InstitutionReference? institution = _institutions.FirstOrDefault(i =>
            !string.IsNullOrWhiteSpace(BuyerName) && string.Equals(i.Name.Trim(), BuyerName.Trim(), StringComparison.OrdinalIgnoreCase));
        Address? address = institution?.Address;
        // Street and house number are joined with a space, and blanks are skipped: "Main St" and
        // "5" give "Main St 5", while "Main St" with no number stays "Main St".
        BuyerStreet = address is null ? "" : string.Join(" ", new[] { address.Street, address.HouseNumber }.Where(x => !string.IsNullOrWhiteSpace(x)));
        // The code is trimmed and upper-cased, so " at " becomes "AT" and the next line allows 10
        // characters. Without a code, DE and 5 characters apply.
        _buyerCountry = string.IsNullOrWhiteSpace(institution?.Address?.CountryCode) ? "DE" : institution!.Address!.CountryCode!.Trim().ToUpperInvariant();
        BuyerPostalCodeMaxLength = _buyerCountry == "DE" ? 5 : 10;
        BuyerPostalCode = institution?.Address?.PostalCode ?? "";
        BuyerCity = institution?.Address?.City ?? "";
        BuyerEmail = institution?.Email ?? "";
        // The Leitweg-ID remembered under this buyer name, as written by ExportAsync after a
        // successful export.
        BuyerReference = string.IsNullOrWhiteSpace(BuyerName) ? "" : _leitweg.Get(BuyerName) ?? "";
        // Keyed by the selected index, so each recipient keeps its own suggestion when the user
        // switches back and forth.
        InvoiceNumber = _numbers.Suggest(RecipientKey, _resolution.NumberPrefix, _resolution.NextNumber, CurrentIssueDate);
        // As with the buyer name, a single recipient needs no selection: its lines are the invoice's.
        _lines = recipient?.Lines ?? (_recipients.Count == 1 ? _recipients[0].Lines : []);
        Lines.Clear();
        string currency = recipient?.Currency ?? _draft.Currency ?? "EUR";
        foreach (EInvoiceLine line in _lines)
        {
            Lines.Add(new EInvoiceLineRow(line.Name, line.Quantity.ToString("0.##", culture) + " " + Localizer.T("EI_Unit_" + line.UnitCode),
                line.UnitPrice.ToString("0.00##", culture) + " " + currency, line.NetAmount.ToString("N2", culture) + " " + currency));
        }
    }

    /// <summary>Ausstelldatum; ohne Eingabe das heutige.</summary>
    private DateOnly CurrentIssueDate => IssueDate is { } value ? DateOnly.FromDateTime(value.Date) : _clock.Today;

    /// <summary>Zugewiesene Nummer für den gewählten Empfänger; ändert sich bis zur Ausstellung noch.</summary>
    private string AssignedNumber() => InvoiceIssuerResolver.AssignedNumber(_resolution, _numbers.AssignedTo(RecipientKey), CurrentIssueDate);

    /// <summary>Absender der aktuellen Ausstellung — Lesefassung, von den Einstellungen geführt.</summary>
    private void UpdateSellerSummary()
    {
        // Read-only text about the sender. Issuer data is only changed through the issuer dialog.
        SellerSummary = _issuer.Summary();
    }

    private void Revalidate()
    {
        if (!_ready) { return; }
        EInvoice invoice = Build();
        Issues.Clear();
        foreach (EInvoiceIssue issue in IssuesFor(invoice))
        {
            Issues.Add(Localizer.T("EI_Issue_" + issue));
        }
        HasIssues = Issues.Count > 0;
        // A warning kept apart from the issue list: it is raised only for a non-blank reference
        // that fails the Leitweg-ID pattern check, and it does not block export.
        LeitwegLooksWrong = !string.IsNullOrWhiteSpace(BuyerReference) && !XRechnung.LooksLikeLeitwegId(BuyerReference);
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The localized format takes three placeholders, net, tax and gross, each shown with two
        // decimals and the invoice currency.
        TotalText = string.Format(Localizer.T("EI_TotalFormat"),
            invoice.NetTotal.ToString("N2", culture) + " " + invoice.Currency,
            invoice.TaxTotal.ToString("N2", culture) + " " + invoice.Currency,
            invoice.GrossTotal.ToString("N2", culture) + " " + invoice.Currency);
    }

    [RelayCommand]
    private async Task EditIssuer()
    {
        // The dialog is only offered while the resolution allows editing the issuer.
        if (!IssuerEditable) { return; }
        var vm = new InvoiceIssuerViewModel(_store);
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new InvoiceIssuerWindow { DataContext = vm });
        // Re-read after the dialog closes, because the dialog works directly on the store and may
        // have changed issuer data.
        _settings = await _store.GetSettingsAsync();
        ApplyIssuer();
        // Beim Öffnen war der Aussteller noch unvollständig; die Nummer musste ohne ihn vorgeschlagen
        // werden. Jetzt ist er da, also wird der Vorschlag neu aufgebaut — sonst widerspricht die
        // Vorschau dem, was beim Speichern entsteht.
        InvoiceNumber = _numbers.Suggest(RecipientKey, _resolution.NumberPrefix, _resolution.NextNumber, _clock.Today);
        // The summary is refreshed here and nowhere else in this class.
        UpdateSellerSummary();
        Revalidate();
    }

    partial void OnSelectedRecipientIndexChanged(int value)
    {
        // During loading, LoadAsync calls ApplyRecipient itself, so a bound list setting the index
        // early must not apply it a second time.
        if (!_ready)
        {
            return;
        }

        ApplyRecipient();
        Revalidate();
    }

    partial void OnInvoiceNumberChanged(string value) => Revalidate();

    /// <summary>Datumsänderung schiebt die vom System vergebene Nummer mit — sonst stimmt sie
    /// über die Jahresgrenze hinweg nicht mit der überein, die beim Speichern zugewiesen wird.</summary>
    partial void OnIssueDateChanged(DateTimeOffset? value)
    {
        // Only a system-assigned number follows the date. Setting InvoiceNumber then revalidates
        // through its own change handler, but only when the value actually changes.
        if (!_ready || !InvoiceIssuerResolver.NumberIsSystemAssigned(_resolution)) { return; }
        InvoiceNumber = AssignedNumber();
    }
    partial void OnBuyerReferenceChanged(string value) => Revalidate();
    partial void OnBuyerNameChanged(string value) => Revalidate();
    partial void OnBuyerPostalCodeChanged(string value) => Revalidate();
    partial void OnBuyerCityChanged(string value) => Revalidate();
    /// <summary>
    /// NumberReadOnly is computed from IssuerEditable, so its change has to be announced by hand.
    /// </summary>
    partial void OnIssuerEditableChanged(bool value) => OnPropertyChanged(nameof(NumberReadOnly));

    [RelayCommand]
    private Task Save() => SaveAsync();

    [RelayCommand]
    private Task SaveZugferd() => SaveZugferdAsync();

    /// <summary>XRechnung-XML speichern.</summary>
    public Task<bool> SaveAsync() => ExportAsync(
        async invoice =>
        {
            // The XML is written as UTF-8 bytes to a file named after the invoice number, for
            // example "xrechnung-<number>.xml".
            string xml = XRechnung.Write(invoice);
            string? path = await DesktopSave.SaveAsync(
                Encoding.UTF8.GetBytes(xml),
                "xrechnung-" + DesktopSave.SafeName(invoice.InvoiceNumber) + ".xml",
                "xml");
            // A null path means the save dialog was cancelled. ExportAsync then returns false and
            // commits nothing.
            return path is null ? null : [path];
        },
        "EI_Saved");

    /// <summary>ZUGFeRD-PDF mit eingebettetem XRechnung-XML.</summary>
    public Task<bool> SaveZugferdAsync() => ExportAsync(
        async invoice =>
        {
            // The PDF and its embedded XML are saved together, with the XML as a companion file,
            // and the returned paths list both.
            ZugferdDocument document = ZugferdPdf.Create(invoice, _clock.Now);
            return await DesktopSave.SaveWithCompanionsAsync(document.Pdf, document.PdfFileName, "pdf",
                [(document.Xml, "xml")]);
        },
        "EI_ZugferdSaved");

    private async Task<bool> ExportAsync(Func<EInvoice, Task<IReadOnlyList<string>?>> write, string savedKey)
    {
        // Die Rechnung bekommt beim Speichern ihre endgültige Nummer aus dem Nummernkreis.
        // Aussteller und Nummernkreis werden frisch gelesen, bevor etwas herausgeht — und nach dem
        // Export noch einmal, bevor die vergebene Nummer festgeschrieben wird.
        _settings = await _store.GetSettingsAsync();
        ApplyIssuer();
        // Without an issuer nothing is written. The status already holds the reason, set by
        // ApplyIssuer.
        if (!IssuerAvailable) { return false; }

        EInvoice invoice = Build();
        // Vor der Vergabe in Sicht: die Nummer, die jetzt entstünde, widerspricht dem Nummernkreis nicht
        // und ist nicht schon benutzt.
        if (IssuesFor(invoice).Count > 0)
        {
            // Shows the blocking issues. For a system-assigned number, the form is also reset to
            // the number the counter would give now.
            Revalidate();
            if (InvoiceIssuerResolver.NumberIsSystemAssigned(_resolution))
            {
                InvoiceNumber = AssignedNumber();
            }
            return false;
        }

        IReadOnlyList<string>? paths;
        // Only I/O, access and invalid-operation failures become a status message; any other
        // exception propagates to the caller.
        try { paths = await write(invoice); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            Status = string.Format(Localizer.T("EI_ExportFailed"), ErrorText.For(exception));
            return false;
        }
        // Null or empty means nothing was written, so no number is consumed.
        if (paths is null || paths.Count == 0) { return false; }

        // Erst jetzt, nach der Ausstellung, wird die Nummer verbraucht und festgeschrieben.
        WorkspaceSettings settings = await _store.GetSettingsAsync();
        // Resolved from freshly read settings, so the commit compares against the counter as it is
        // now and not as it was when the dialog opened.
        InvoiceIssuerResolution resolution = GalneRen.Sync.Client.InvoiceIssuerSync.Resolve(settings);
        // Commit returns the next counter value. Only when it differs from the stored one is it
        // written into the settings.
        int commitResult = _numbers.Commit(RecipientKey, invoice.InvoiceNumber,
            resolution.NumberPrefix, resolution.NextNumber, invoice.IssueDate);
        bool changed = InvoiceIssuerResolver.RecordIssued(settings, resolution, invoice.InvoiceNumber);
        if (commitResult != resolution.NextNumber)
        {
            InvoiceIssuerResolver.CommitNextNumber(settings, resolution, commitResult);
        }
        // The settings are saved once, and only if recording the issued number or the counter
        // actually changed them.
        if (changed || commitResult != resolution.NextNumber)
        {
            await _store.SaveSettingsAsync(settings);
        }
        _settings = settings;
        // Switches to the saved settings, so the next suggestion starts from the advanced counter.
        ApplyIssuer();

        // The Leitweg-ID is stored under the buyer name, trimmed, even when it is empty, so a
        // later invoice to the same buyer gets this value back.
        if (!string.IsNullOrWhiteSpace(BuyerName))
        {
            // Die Leitweg-ID wird je Behörde gemerkt.
            _leitweg.Set(BuyerName, BuyerReference.Trim());
        }
        // The saved message followed by one line per written path, for example the PDF path and
        // then the XML path.
        Status = Localizer.T(savedKey) + "\n" + string.Join("\n", paths.Select(p => string.Format(Localizer.T("Common_SavedTo"), p)));
        return true;
    }

    /// <summary>Prüfungsliste: XRechnung-Regeln und Konflikte der Rechnungsnummer.</summary>
    private List<EInvoiceIssue> IssuesFor(EInvoice invoice)
    {
        // The XRechnung rules come first; the number checks are added to the same list.
        List<EInvoiceIssue> issues = XRechnung.Validate(invoice).ToList();
        // Another recipient in this session already holds this number.
        if (_numbers.IsUsedByOther(RecipientKey, invoice.InvoiceNumber))
        {
            issues.Add(EInvoiceIssue.InvoiceNumberAlreadyIssued);
        }
        // Checks the number against the counter and the number assigned to this recipient. Any
        // conflict is added as a single issue.
        if (InvoiceIssuerResolver.NumberIssue(_settings, _resolution, invoice.InvoiceNumber,
            _numbers.AssignedTo(RecipientKey), invoice.IssueDate) is { } number)
        {
            issues.Add(number);
        }
        return issues;
    }

    /// <summary>
    /// Closing is left to whoever subscribes to RequestClose; with no subscriber, nothing happens.
    /// </summary>
    [RelayCommand]
    private void Close() => RequestClose?.Invoke();
}
