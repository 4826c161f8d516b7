/*
 * Lets a user manage one person's imported calendars and the external commitments that come from
 * them. LoadAsync records the person and case ids. RefreshAsync then rebuilds both observable
 * lists from a SchedulingWorkspace. File and URL imports both go through ApplyAsync, which runs
 * the workspace import, turns the outcome into a localized status line and refreshes. Removing an
 * item or adding a manual commitment also ends with a refresh. LoadAsync must run first, because
 * until then both ids are Guid.Empty.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using Avalonia;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Scheduling;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Views;

#pragma warning disable IDE0052

namespace GalneRen.Desktop.ViewModels;

/// Import and oversight of a person's calendars and the external commitments they carry.
public sealed partial class PersonCalendarsViewModel : ViewModelBase
{
    /// <summary>
    /// One client is shared by every instance of this view model, and only URL imports use it.
    /// </summary>
    private static readonly HttpClient Http = CalendarSource.NewClient();

    private readonly IDataStore _store;
    private readonly IClock _clock;
    /// <summary>
    /// The workspace is built over the same store and clock this view model receives.
    /// </summary>
    private readonly SchedulingWorkspace _workspace;
    /// <summary>
    /// Both ids are set by LoadAsync, and every workspace call below uses them.
    /// </summary>
    private Guid _personId;
    private Guid _caseId;

    [ObservableProperty] private string _personName = "";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private string _newTitle = "";
    /// <summary>
    /// LoadAsync replaces this with the injected clock's current day.
    /// </summary>
    [ObservableProperty] private DateTimeOffset _newDate = DateTimeOffset.Now;
    [ObservableProperty] private string _newFrom = "09:00";
    [ObservableProperty] private string _newTo = "10:00";
    [ObservableProperty] private bool _newAllDay;
    [ObservableProperty] private int _selectedRefreshIndex;
    [ObservableProperty] private bool _hasCalendars;
    [ObservableProperty] private bool _hasCommitments;

    public PersonCalendarsViewModel(IDataStore store, IClock clock)
    {
        _store = store;
        _clock = clock;
        _workspace = new SchedulingWorkspace(_store, _clock);
        RefreshOptions = [
            Localizer.T("Calendars_AutoRefresh3Days"),
            Localizer.T("Calendars_AutoRefreshDaily"),
            Localizer.T("Calendars_AutoRefreshWeekly"),
            Localizer.T("Calendars_AutoRefreshOff")];
    }

    public ObservableCollection<PersonCalendarRow> Calendars { get; } = [];

    public ObservableCollection<PersonCommitmentRow> Commitments { get; } = [];

    public event Action? RequestClose;

    /// The values the auto-refresh offer takes, parallel to the combo box options.
    public string[] RefreshOptions { get; }

    /// <summary>
    /// Maps the combo index to hours: 1 gives 24, 2 gives 168, 3 gives 0 (off), and 0 or any other
    /// index gives 72. For example, index 2 yields 168, one week.
    /// </summary>
    private int RefreshHours => SelectedRefreshIndex switch { 1 => 24, 2 => 168, 3 => 0, _ => 72 };

    public async Task LoadAsync(Guid personId)
    {
        _personId = personId;
        var person = await _store.Persons.GetAsync(personId);
        // An unknown id leaves the name, date and lists untouched.
        if (person == null) return;
        _caseId = person.CaseId;

        PersonName = person.DisplayName;
        // Midnight of the clock's day, combined with the machine's current UTC offset.
        NewDate = new DateTimeOffset(_clock.Today.ToDateTime(TimeOnly.MinValue), DateTimeOffset.Now.Offset);
        await RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        // Clearing first keeps repeated refreshes from duplicating rows.
        Calendars.Clear();
        foreach (var calendar in await _workspace.GetCalendarsAsync(_personId))
        {
            Calendars.Add(new PersonCalendarRow(calendar.Id,
                string.IsNullOrWhiteSpace(calendar.Label) ? Localizer.T("Calendars_Unnamed") : calendar.Label,
                Detail(calendar)));
        }
        HasCalendars = Calendars.Count > 0;

        Commitments.Clear();
        var today = _clock.Today;
        // Only commitments dated today or later are kept, at most 80 of them, in the order the
        // workspace returns them.
        foreach (var commitment in (await _workspace.GetCommitmentsAsync(_caseId, _personId))
            .Where(entry => entry.Date >= today).Take(80))
        {
            Commitments.Add(new PersonCommitmentRow(commitment.Id,
                string.IsNullOrWhiteSpace(commitment.Title) ? Localizer.T("Calendars_Busy") : commitment.Title,
                Describe(commitment), commitment.Source == ExternalCommitmentSource.Manual));
        }
        HasCommitments = Commitments.Count > 0;
    }

    private static string Detail(PersonCalendar calendar)
    {
        // The text starts with the local import time in short general format and the event count.
        // A covered-until date is appended when present, and URL calendars also get their refresh
        // interval, or the never text when the hours are zero or less.
        var text = string.Format(CultureInfo.CurrentCulture, Localizer.T("Calendars_ImportedAt"),
            calendar.ImportedAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture), calendar.EventCount);
        if (calendar.CoveredUntil is { } until)
        {
            text += " · " + string.Format(CultureInfo.CurrentCulture, Localizer.T("Calendars_CoveredUntil"),
                until.ToString("d", CultureInfo.CurrentCulture));
        }
        if (calendar.SourceKind != CalendarSourceKind.Url) return text;
        return text + " · " + (calendar.AutoRefreshHours > 0
            ? string.Format(CultureInfo.CurrentCulture, Localizer.T("Calendars_AutoRefreshEvery"), calendar.AutoRefreshHours)
            : Localizer.T("Calendars_AutoRefreshNever"));
    }

    private static string Describe(ExternalCommitment commitment)
    {
        // All-day entries show only the date. Timed ones add start and end in invariant 24-hour
        // form, so 9:05 shows as 09:05 in every culture.
        if (commitment.IsAllDay)
            return string.Format(CultureInfo.CurrentCulture, Localizer.T("Calendars_AllDayOn"), commitment.Date.ToString("d", CultureInfo.CurrentCulture));
        return string.Format(CultureInfo.CurrentCulture, Localizer.T("Calendars_Window"),
            commitment.Date.ToString("d", CultureInfo.CurrentCulture),
            commitment.StartTime.ToString("HH:mm", CultureInfo.InvariantCulture),
            commitment.EndTime.ToString("HH:mm", CultureInfo.InvariantCulture));
    }

    [RelayCommand]
    private async Task ImportFileAsync()
    {
        var owner = ActiveWindow();
        // Without a classic desktop lifetime there is no window to own the picker, so nothing
        // happens.
        if (owner == null) return;
        var picked = await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("iCalendar") { Patterns = ["*.ics", "*.ical", "*.ifb"] }]
        });
        // Cancelling the picker returns an empty list.
        if (picked.Count == 0) return;

        Guid? replaces = null;
        // An earlier file calendar with the same file name counts as the same source. Answering
        // update replaces that calendar, and any other answer imports alongside it.
        var known = await _workspace.FindSameSourceAsync(_personId, CalendarSourceKind.File, picked[0].Name);
        if (known != null)
        {
            var update = await new ConfirmWindow(Localizer.T("Calendars_Title"),
                string.Format(CultureInfo.CurrentCulture, Localizer.T("Calendars_ReplaceAsk"), picked[0].Name),
                Localizer.T("Calendars_ReplaceUpdate"), Localizer.T("Calendars_ReplaceAdd"))
                .ShowDialog<bool>(owner);
            if (update) replaces = known.Id;
        }

        // The stream stays open until the method ends, which is after ApplyAsync has finished.
        await using var stream = await picked[0].OpenReadAsync();
        var content = await CalendarSource.ReadAsync(stream);
        // File imports always get 72 hours regardless of the combo selection, and the file name
        // serves as both label and source key.
        await ApplyAsync(picked[0].Name, CalendarSourceKind.File, picked[0].Name, content, replaces, autoRefreshHours: 72);
    }

    [RelayCommand]
    private async Task ImportUrlAsync()
    {
        var owner = ActiveWindow();
        if (owner == null) return;
        var url = await new TextPromptWindow(Localizer.T("Calendars_ImportUrl"),
            Localizer.T("Calendars_ImportUrlHint"), "https://").ShowDialog<string>(owner);
        if (string.IsNullOrWhiteSpace(url)) return;

        var normalized = url.Trim().Replace("webcal://", "https://", StringComparison.OrdinalIgnoreCase);
        var content = await CalendarSource.DownloadAsync(Http, normalized);
        // URL imports get an empty label and the combo's interval, and they skip the same-source
        // check, so they never replace an existing calendar.
        await ApplyAsync(string.Empty, CalendarSourceKind.Url, normalized, content, autoRefreshHours: RefreshHours);
    }

    private async Task ApplyAsync(string label, CalendarSourceKind kind, string source, string content,
        Guid? replaces = null, int autoRefreshHours = 72)
    {
        var outcome = await _workspace.ImportAsync(_caseId, _personId, label, kind, source, content,
            replaces, autoRefreshHours);
        // An import with zero events gets its own message. Any status not listed here falls to the
        // generic failure text.
        StatusText = outcome.Status switch
        {
            CalendarImportStatus.Imported => outcome.EventCount == 0
                ? Localizer.T("Calendars_ImportedEmpty")
                : string.Format(CultureInfo.CurrentCulture, Localizer.T("Calendars_Imported"), outcome.EventCount),
            CalendarImportStatus.Damaged => Localizer.T("Calendars_ImportDamaged"),
            CalendarImportStatus.TooLarge => Localizer.T("Calendars_ImportTooLarge"),
            CalendarImportStatus.Unsupported => Localizer.T("Calendars_ImportUnsupported"),
            CalendarImportStatus.Gone => Localizer.T("Calendars_ImportGone"),
            _ => Localizer.T("Calendars_ImportFailed")
        };
        // Refreshes after every outcome, failures included.
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task RemoveCalendarAsync(PersonCalendarRow? row)
    {
        // A null row from the command parameter is ignored.
        if (row == null) return;
        await _workspace.RemoveCalendarAsync(row.Id);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task RemoveCommitmentAsync(PersonCommitmentRow? row)
    {
        if (row == null) return;
        await _workspace.RemoveCommitmentAsync(row.Id);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task AddCommitmentAsync()
    {
        // Adding does nothing before a person has been loaded.
        if (_personId == Guid.Empty) return;
        // Unparsable times fall back to 09:00 and 10:00. A timed entry whose end is not after its
        // start, such as 14:00 to 13:30, is dropped without a message. All-day entries skip this
        // check.
        var from = ContactAvailabilityRow.Parse(NewFrom) ?? new TimeOnly(9, 0);
        var to = ContactAvailabilityRow.Parse(NewTo) ?? new TimeOnly(10, 0);
        if (!NewAllDay && to <= from) return;

        var saved = await _workspace.SaveCommitmentAsync(new ExternalCommitment
        {
            CaseId = _caseId,
            PersonId = _personId,
            Source = ExternalCommitmentSource.Manual,
            Title = string.IsNullOrWhiteSpace(NewTitle) ? null : NewTitle.Trim(),
            Date = DateOnly.FromDateTime(NewDate.LocalDateTime),
            StartTime = from,
            EndTime = to,
            IsAllDay = NewAllDay
        });
        // A false result shows the same gone message that imports use, and the lists are reloaded.
        if (!saved)
        {
            StatusText = Localizer.T("Calendars_ImportGone");
            await RefreshAsync();
            return;
        }

        // Only the title is reset, so the date, times and all-day flag carry over to the next
        // entry.
        NewTitle = "";
        await RefreshAsync();
    }

    [RelayCommand]
    private void Close() => RequestClose?.Invoke();

    private static Avalonia.Controls.Window? ActiveWindow()
    {
        if (Application.Current?.ApplicationLifetime
            is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return null;
        }
        // The active window is preferred, then the main window. The result can still be null.
        return lifetime.Windows.FirstOrDefault(window => window.IsActive) ?? lifetime.MainWindow;
    }
}
