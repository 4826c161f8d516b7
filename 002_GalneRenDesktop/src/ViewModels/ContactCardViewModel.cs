/*
 * Loads the user's own staff contact card from the data store and mirrors its fields and weekly
 * availability into bindable properties. Edits are written back through SaveAsync, and sync
 * conflicts are settled through the keep-local and keep-server commands. The own card and
 * substitutes' cards can be shared by clipboard, email, vCard file or QR code. LoadAsync must run
 * first because it fills the shared state (_card, _slots, _editedFrom) that every command reads,
 * and commands do nothing while _card is null. Each sharing command re-reads the stored card
 * through StillShareableAsync before it sends anything out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Platform.Storage;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Sharing;
using GalneRen.Desktop.Localization;
using GalneRen.Licensing.Contracts;
using GalneRen.Sync.Client;
using QRCoder;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Eigene Kontaktkarte lesen und bearbeiten (nur mit Lizenz).</summary>
public sealed partial class ContactCardViewModel : ViewModelBase
{
    /// <summary>
    /// Monday-first display order for the availability rows. DayOfWeek itself numbers Sunday as 0,
    /// so this array exists only to order the rows; lookups still use the enum value.
    /// </summary>
    private static readonly DayOfWeek[] WeekOrder =
    {
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,
        DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday
    };

    private readonly IDataStore store;
    private readonly IClock clock;
    private readonly IContactActionService contacts;
    private readonly Services.DesktopSyncService sync;
    /// <summary>
    /// Stays null until LoadAsync finds or creates the card under a valid license, and all commands
    /// return early in that case.
    /// </summary>
    private StaffContactCard? _card;
    /// <summary>
    /// Fingerprint of the card as last loaded or saved. SaveOwnEditAsync receives it as the base
    /// the user's edit started from.
    /// </summary>
    private string? _editedFrom;
    /// <summary>
    /// Backs both AvailabilityText and the Availability rows. After a load it is the card's own
    /// Availability value, and on save it is replaced by the list parsed from the rows.
    /// </summary>
    private List<AvailabilitySlot> _slots = new();

    public ContactCardViewModel(IDataStore store, IClock clock,
        IContactActionService contacts, Services.DesktopSyncService sync)
    {
        this.store = store;
        this.clock = clock;
        this.contacts = contacts;
        this.sync = sync;
    }

    /// <summary>Kontakte der vertretenden Kolleginnen und Kollegen.</summary>
    public ObservableCollection<ContactShareRow> Substitutes { get; } = new();

    /// <summary>Verfügbarkeit der eigenen Karte, bearbeitbar in der Anzeige.</summary>
    public ObservableCollection<ContactAvailabilityRow> Availability { get; } = new();

    /// <summary>Öffnet die Zentrale für Personal- und Vertretungskontakte.</summary>
    public event Action? ManageRequested;

    /// <summary>Bietet einen QR-Code zum Anzeigen an.</summary>
    public event Action<ContactQrPreview>? QrRequested;

    public event Action? RequestClose;

    /// <summary>
    /// Read fresh on every access. It is false when no Application instance exists or when the
    /// Registration feature gate is missing or disabled.
    /// </summary>
    public bool IsLicensed
    {
        get
        {
            if (Application.Current is null)
                return false;
            return App.Services.GetService(typeof(IFeatureGate)) is IFeatureGate gate && gate.IsEnabled(LicenseFeature.Registration);
        }
    }

    public async Task LoadAsync()
    {
        // Raised before the license check so the view updates its licensed state even when loading
        // stops right here.
        OnPropertyChanged(nameof(IsLicensed));
        if (!IsLicensed) return;

        var cards = await store.StaffContactCards.AllAsync();
        var settings = await store.GetSettingsAsync();
        // Prefers a card already flagged as own and falls back to a card with the configured
        // server user id. If neither matches, _card ends up null.
        _card = cards.FirstOrDefault(card => card.IsOwn)
            ?? (settings.ServerUserId is { } id
                ? cards.FirstOrDefault(card => card.ServerUserId == id) : null);

        if (_card is null)
        {
            // A brand-new own card is seeded from the settings' name and provider and stored at
            // once, so later saves update an existing record.
            _card = new StaffContactCard
            {
                ServerUserId = settings.ServerUserId,
                IsOwn = true,
                DisplayName = settings.ProfessionalName ?? string.Empty,
                OrganizationName = settings.ProviderName
            };
            await store.StaffContactCards.UpsertAsync(_card);
        }
        else if (!_card.IsOwn)
        {
            // A card matched only by server user id is claimed as the own card and persisted with
            // that flag.
            _card.IsOwn = true;
            await store.StaffContactCards.UpsertAsync(_card);
        }

        // Missing fields become empty strings for the text boxes, and Clean turns empty input back
        // into null on save.
        DisplayName = _card.DisplayName;
        JobTitle = _card.JobTitle ?? "";
        OrganizationName = _card.OrganizationName ?? "";
        Department = _card.Department ?? "";
        OfficePhone = _card.OfficePhone ?? "";
        MobilePhone = _card.MobilePhone ?? "";
        Email = _card.Email ?? "";
        Website = _card.Website ?? "";
        AvailabilityNote = _card.AvailabilityNote ?? "";
        EmergencyContact = _card.EmergencyContact ?? "";
        Note = _card.Note ?? "";
        ShareEnabled = _card.ShareEnabled;
        IsManaged = _card.IsManaged;
        HasConflict = _card.HasSyncConflict;
        _slots = _card.Availability;
        // Kurz-Text und die Spalten werden aus derselben Liste gelesen.
        AvailabilityText = AvailabilityFormatter.ToSingleLine(_slots);
        HasAvailability = !string.IsNullOrWhiteSpace(AvailabilityText);
        BuildAvailabilityRows();
        UpdateSummary();
        _editedFrom = ContactCardFingerprint.Of(_card);
        // Reuses the card list already read above instead of querying the store again.
        await LoadSubstitutesAsync(cards, settings.ServerUserId);
    }

    private async Task LoadSubstitutesAsync(IReadOnlyList<StaffContactCard> cards,
        Guid? ownUserId)
    {
        Substitutes.Clear();
        var substitutions = await store.StaffSubstitutions.AllAsync();
        // Only substitutions that OwnSubstitutions returns for the current time are used, and at
        // most 30 of them become rows.
        var active = ContactShareRules.OwnSubstitutions(substitutions, ownUserId,
            clock.Now).Take(30);
        foreach (var substitution in active)
        {
            var person = ContactShareRules.ForUser(cards, substitution.SubstituteUserId);
            // Substitutes without a stored card, or whose card the sharing rules reject, are left
            // out of the list.
            if (person is null || !ContactShareRules.CanShare(person))
                continue;
            Substitutes.Add(new ContactShareRow(person.DisplayName,
                ContactCardFormatter.DescribePeriod(substitution.ValidFromUtc,
                    substitution.ValidUntilUtc),
                ContactCardFormatter.ToDetailText(person), person, substitution));
        }
        HasSubstitutes = Substitutes.Count > 0;
        // The header shows the count of rows actually added, for example three usable substitutes
        // give the localized label followed by " (3)".
        SubstitutesHeader = Localizer.T("ContactShare_Substitutes")
            + $" ({Substitutes.Count})";
    }

    private void BuildAvailabilityRows()
    {
        Availability.Clear();
        // AbbreviatedDayNames is indexed by DayOfWeek value with Sunday at 0, which is why the
        // lookup below casts the day instead of using its position in WeekOrder.
        var names = System.Globalization.CultureInfo.CurrentUICulture
            .DateTimeFormat.AbbreviatedDayNames;
        foreach (var day in WeekOrder)
        {
            // Only valid slots for this day count, sorted by start time. The first slot fills
            // window 1 and the second fills window 2, so a day with three slots shows only its two
            // earliest.
            var slots = _slots.Where(slot => slot.Day == day && slot.IsValid)
                .OrderBy(slot => slot.From).ToList();
            var row = new ContactAvailabilityRow(day, names[(int)day]);
            if (slots.Count > 0)
            {
                row.IsActive = true;
                row.From1 = ContactAvailabilityRow.Format(slots[0].From);
                row.To1 = ContactAvailabilityRow.Format(slots[0].To);
            }
            if (slots.Count > 1)
            {
                row.From2 = ContactAvailabilityRow.Format(slots[1].From);
                row.To2 = ContactAvailabilityRow.Format(slots[1].To);
            }
            Availability.Add(row);
        }
    }

    private List<AvailabilitySlot> ReadAvailabilityRows()
    {
        var slots = new List<AvailabilitySlot>();
        foreach (var row in Availability)
        {
            // Times typed into an inactive day are ignored.
            if (!row.IsActive)
                continue;
            foreach (var window in new[]
            {
                (row.From1, row.To1), (row.From2, row.To2)
            })
            {
                // A window is dropped if either time fails to parse or if the end is not after the
                // start. Equal start and end times therefore produce no slot, and a day can yield
                // zero, one or two slots.
                if (ContactAvailabilityRow.Parse(window.Item1) is not { } from
                    || ContactAvailabilityRow.Parse(window.Item2) is not { } to
                    || to <= from)
                    continue;
                slots.Add(new AvailabilitySlot { Day = row.Day, From = from, To = to });
            }
        }
        // Sorting uses the DayOfWeek value, so Sunday slots come first in the stored list even
        // though the rows show Sunday last.
        return slots.OrderBy(slot => slot.Day).ThenBy(slot => slot.From).ToList();
    }

    private void UpdateSummary()
    {
        if (_card is null)
        {
            SummaryText = string.Empty;
            HasDetails = false;
            return;
        }
        // Details only count when the card has contact data and a non-blank name. SharingBlocked
        // marks cards that have details but that the sharing rules reject.
        HasDetails = _card.HasContactDetails && !string.IsNullOrWhiteSpace(_card.DisplayName);
        CanShareCard = ContactShareRules.CanShare(_card);
        SharingBlocked = HasDetails && !CanShareCard;
        SummaryText = HasDetails ? ContactCardFormatter.ToDetailText(_card) : string.Empty;
    }

    [RelayCommand]
    private void Manage() => ManageRequested?.Invoke();

    /// <summary>Behält die eigene lokale Fassung nach einem Abgleichskonflikt bewusst.</summary>
    [RelayCommand]
    private async Task KeepLocalAsync()
    {
        if (_card is null) return;
        // After the local version is kept, the card is reloaded and a sync is attempted. A sync
        // failure is recorded in diagnostics instead of being thrown to the command.
        await ContactDirectorySynchronizer.KeepLocalCardAsync(store, _card.Id);
        StatusText = Localizer.T("ContactCard_ConflictKeptLocal");
        await LoadAsync();
        try { await sync.SyncNowAsync(); }
        catch (Exception exception) { Services.DesktopDiagnostics.Record(exception, "ContactCard.Sync"); }
    }

    /// <summary>Übernimmt die geprüfte Serverfassung und verwirft die lokale Alternative.</summary>
    [RelayCommand]
    private async Task KeepServerAsync()
    {
        if (_card is null) return;
        // Passes the fingerprint of the card as currently shown, so the sync service can tell
        // whether the card changed in the meantime. Each outcome maps to its own status message,
        // and any other outcome falls to the needs-server text.
        var outcome = await sync.KeepServerContactCardAsync(_card.Id,
            ContactCardFingerprint.Of(_card));
        // LoadAsync leaves StatusText alone, so the outcome message set afterwards is what remains
        // visible.
        await LoadAsync();
        StatusText = Localizer.T(outcome switch
        {
            ContactConflictResolution.Applied => "ContactCard_ConflictKeptServer",
            ContactConflictResolution.ChangedMeanwhile => "ContactCard_ConflictChangedAgain",
            _ => "ContactCard_ConflictNeedsServer"
        });
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (_card is null) return;
        // Managed cards are not saved. Reloading discards the user's unsaved field edits.
        if (_card.IsManaged)
        {
            StatusText = Localizer.T("ContactCard_Managed");
            await LoadAsync();
            return;
        }

        // The name is trimmed but kept even when empty, while optional fields go through Clean and
        // become null when blank.
        _card.DisplayName = DisplayName.Trim();
        _card.JobTitle = Clean(JobTitle);
        _card.OrganizationName = Clean(OrganizationName);
        _card.Department = Clean(Department);
        _card.OfficePhone = Clean(OfficePhone);
        _card.MobilePhone = Clean(MobilePhone);
        _card.Email = Clean(Email);
        _card.Website = Clean(Website);
        _card.AvailabilityNote = Clean(AvailabilityNote);
        _card.EmergencyContact = Clean(EmergencyContact);
        _card.Note = Clean(Note);
        _card.ShareEnabled = ShareEnabled;
        // Availability is read back from the rows, so only parsable windows of active days survive
        // the save.
        _slots = ReadAvailabilityRows();
        _card.Availability = _slots;
        AvailabilityText = AvailabilityFormatter.ToSingleLine(_slots);
        HasAvailability = !string.IsNullOrWhiteSpace(AvailabilityText);
        _card.IsOwn = true;
        // The pre-edit fingerprint lets the synchronizer compare this edit against the version it
        // started from.
        await ContactDirectorySynchronizer.SaveOwnEditAsync(store, _card, _editedFrom);
        // Die eigene gespeicherte Fassung wird zur neuen Vergleichsgrundlage.
        _editedFrom = ContactCardFingerprint.Of(_card);
        StatusText = Localizer.T("ContactCard_Saved");
        UpdateSummary();
        // Reads the conflict flag from the card after the save, so a conflict found during the
        // save shows up here.
        HasConflict = _card.HasSyncConflict;
        // The close request fires before any sync, so the caller does not wait on the network.
        RequestClose?.Invoke();
        // A card in conflict is not pushed. Otherwise a sync failure is only recorded.
        if (!HasConflict)
        {
            try { await sync.SyncNowAsync(); }
            catch (Exception exception)
            {
                Services.DesktopDiagnostics.Record(exception, "ContactCard.Sync");
            }
        }
        // Reloading picks up whatever the sync changed. When a conflict remains, the saved message
        // is replaced by the conflict title.
        await LoadAsync();
        if (HasConflict)
            StatusText = Localizer.T("ContactCard_ConflictTitle");
    }

    /// <summary>
    /// Returns the card as currently stored when it may still be shared. Otherwise it sets the
    /// blocked status, reloads so the lists reflect the stored state, and returns null; an
    /// unlicensed session is blocked without touching the store.
    /// </summary>
    private async Task<StaffContactCard?> StillShareableAsync(StaffContactCard? card)
    {
        if (card is null)
            return null;
        if (!IsLicensed)
        {
            StatusText = Localizer.T("ContactShare_Blocked");
            return null;
        }

        // Vertretung kann außerhalb der Programmsitzung enden; der letzte gespeicherte Stand gilt.
        var current = await store.StaffContactCards.GetAsync(card.Id);
        if (ContactShareRules.CanShare(current))
            return current;
        StatusText = Localizer.T("ContactShare_Blocked");
        await LoadAsync();
        return null;
    }

    [RelayCommand]
    private async Task CopyOwnAsync()
    {
        var card = await StillShareableAsync(_card);
        if (card is null)
            return;
        // The own card is shared without a substitution, hence null as the context argument.
        var message = ContactCardFormatter.BuildMessage(card,
            ContactShareRules.ContextFor(card, null));
        await contacts.CopyAsync(message);
        StatusText = Localizer.T("ContactShare_Copied");
    }

    [RelayCommand]
    private async Task ExportOwnAsync()
    {
        var card = await StillShareableAsync(_card);
        if (card is null)
            return;
        await ExportAsync(card);
    }

    [RelayCommand]
    private async Task CopyRowAsync(ContactShareRow? row)
    {
        // Row actions check the row's stored card, but the message still uses the context captured
        // when the row was built.
        if (row is null || await StillShareableAsync(row.Card) is not { } card)
            return;
        await contacts.CopyAsync(
            ContactCardFormatter.BuildMessage(card, row.Context));
        StatusText = Localizer.T("ContactShare_Copied");
    }

    [RelayCommand]
    private async Task ExportRowAsync(ContactShareRow? row)
    {
        if (row is null || await StillShareableAsync(row.Card) is not { } card)
            return;
        await ExportAsync(card);
    }

    [RelayCommand]
    private async Task EmailRowAsync(ContactShareRow? row)
    {
        if (row is null || await StillShareableAsync(row.Card) is not { } card)
            return;
        await contacts.ComposeEmailAsync(null, ContactCardFormatter.BuildSubject(card, row.Context),
            ContactCardFormatter.BuildMessage(card, row.Context));
    }

    [RelayCommand]
    private async Task EmailOwnAsync()
    {
        var card = await StillShareableAsync(_card);
        if (card is null)
            return;
        var context = ContactShareRules.ContextFor(card, null);
        await contacts.ComposeEmailAsync(null, ContactCardFormatter.BuildSubject(card, context),
            ContactCardFormatter.BuildMessage(card, context));
    }

    [RelayCommand]
    private async Task ShowOwnQrAsync()
    {
        var card = await StillShareableAsync(_card);
        // The QR subtitle falls back from job title to organization to an empty string.
        if (card is not null)
            ShowQr(card, card.JobTitle ?? card.OrganizationName ?? "");
    }

    [RelayCommand]
    private async Task ShowRowQrAsync(ContactShareRow? row)
    {
        if (row is null || await StillShareableAsync(row.Card) is not { } card)
            return;
        ShowQr(card, row.Subtitle);
    }

    private void ShowQr(StaffContactCard card, string subtitle)
    {
        // The vCard text is encoded with low error correction as UTF-8 with an ECI marker and no
        // byte-order mark, so non-ASCII names stay intact. The PNG uses 10 pixels per module and
        // is handed to the view as a bitmap.
        var vCard = VCardBuilder.Build(card, clock.Now);
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(vCard, QRCodeGenerator.ECCLevel.L,
            forceUtf8: true, utf8BOM: false, eciMode: QRCodeGenerator.EciMode.Utf8);
        var png = new PngByteQRCode(data).GetGraphic(10, true);
        using var stream = new MemoryStream(png);
        QrRequested?.Invoke(new ContactQrPreview(card.DisplayName, subtitle, new Bitmap(stream)));
    }

    private async Task ExportAsync(StaffContactCard card)
    {
        // If there is no active window or the user cancels the picker, the method returns without
        // writing a file or changing the status.
        if (card is null)
            return;
        var window = ActiveWindow();
        if (window is null)
            return;
        var file = await window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = VCardBuilder.FileName(card),
            DefaultExtension = "vcf",
            FileTypeChoices = new[] { new FilePickerFileType("vCard") { Patterns = new[] { "*.vcf" } } }
        });
        if (file is null)
            return;
        await using var stream = await file.OpenWriteAsync();
        // Encoding.UTF8.GetBytes emits no byte-order mark, so the file starts directly with the
        // vCard text.
        var data = Encoding.UTF8.GetBytes(VCardBuilder.Build(card, clock.Now));
        await stream.WriteAsync(data);
        StatusText = Localizer.T("ContactCard_Exported");
    }

    /// <summary>
    /// Picks the active desktop window, or the main window if none is active. Outside a classic
    /// desktop lifetime it returns null, and export then does nothing.
    /// </summary>
    private static Window? ActiveWindow()
        => Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime
            ? lifetime.Windows.FirstOrDefault(item => item.IsActive) ?? lifetime.MainWindow
            : null;

    /// <summary>
    /// Whitespace-only input becomes null and anything else is trimmed, for example "  " gives null
    /// and " a " gives "a".
    /// </summary>
    private static string? Clean(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        return value.Trim();
    }

    /// <summary>
    /// The toolkit generates a bindable property for each of these fields. Edits stay in the fields
    /// until SaveAsync copies them onto _card.
    /// </summary>
    [ObservableProperty] private string _displayName = "";
    [ObservableProperty] private string _jobTitle = "";
    [ObservableProperty] private string _organizationName = "";
    [ObservableProperty] private string _department = "";
    [ObservableProperty] private string _officePhone = "";
    [ObservableProperty] private string _mobilePhone = "";
    [ObservableProperty] private string _email = "";
    [ObservableProperty] private string _website = "";
    [ObservableProperty] private string _availabilityNote = "";
    [ObservableProperty] private string _emergencyContact = "";
    [ObservableProperty] private string _note = "";
    /// <summary>
    /// Defaults to true until LoadAsync copies the stored setting.
    /// </summary>
    [ObservableProperty] private bool _shareEnabled = true;
    [ObservableProperty] private bool _isManaged;
    [ObservableProperty] private string _availabilityText = "";
    [ObservableProperty] private bool _hasAvailability;
    [ObservableProperty] private bool _hasSubstitutes;
    [ObservableProperty] private string _substitutesHeader = "";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private string _summaryText = "";
    [ObservableProperty] private bool _hasDetails;
    [ObservableProperty] private bool _canShareCard;

    /// <summary>Kontakt bleibt gespeichert, ist aber zurzeit nicht vertretungsfähig.</summary>
    [ObservableProperty] private bool _sharingBlocked;
    [ObservableProperty] private bool _hasConflict;
}
