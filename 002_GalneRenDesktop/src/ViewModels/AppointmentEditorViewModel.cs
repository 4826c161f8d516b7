/*
 * Edits a single appointment or one occurrence of a recurring series, and can also create a new
 * series or delete entries. The constructor copies the appointment into bindable fields. For an
 * occurrence, it starts LoadSeriesAsync, which fills the repeat fields on the UI thread once the
 * series arrives. Repeat-related property changes all funnel into UpdateRepeatSummary, which keeps
 * a readable summary current. SaveAsync writes the fields back to the entity and takes one of
 * three routes: a plain upsert, creating a new series, or a scoped series change through
 * SaveSeriesOccurrenceAsync. Each successful path raises RequestClose so the hosting dialog can
 * close.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;
using GalneRen.Licensing.Contracts;
using GalneRen.Scheduling;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class AppointmentEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly Appointment _entity;
    /// <summary>
    /// Fixed at construction: true when no appointment was passed in. It selects the defaults, the
    /// delete rules and whether a measure is auto-selected.
    /// </summary>
    private readonly bool _isNew;
    private readonly List<CaseOption> _cases;

    private readonly AppointmentSeriesService _series;
    /// <summary>
    /// Null until LoadSeriesAsync finds the series; stays null for appointments that are not
    /// occurrences or whose series no longer exists.
    /// </summary>
    private AppointmentSeries? _editingSeries;

    /// <summary>
    /// For a new appointment this is the default-reminder load; otherwise it is already completed.
    /// Callers can await it before reading Reminder.
    /// </summary>
    public Task DefaultsLoaded { get; }

    /// <summary>
    /// Fills Reminder only when the stored default is positive and the field is still empty, so a
    /// value typed first is kept. Any failure is recorded and swallowed, leaving Reminder as it
    /// was.
    /// </summary>
    private async Task ApplyDefaultReminderAsync()
    {
        try
        {
            var settings = await _store.GetSettingsAsync();
            var minutes = settings.DefaultReminderMinutesBefore;
            if (minutes > 0 && string.IsNullOrEmpty(Reminder))
            {
                Reminder = minutes.ToString();
            }
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "AppointmentEditor.Defaults");
        }
    }

    [ObservableProperty] private int _caseIndex;

    [ObservableProperty] private int _kindIndex;

    [ObservableProperty] private DateTimeOffset? _date;

    [ObservableProperty] private TimeSpan? _start;

    [ObservableProperty] private TimeSpan? _end;

    [ObservableProperty] private string _location = "";

    [ObservableProperty] private string _reminder = "";

    [ObservableProperty] private string _error = "";

    [ObservableProperty] private bool _repeatEnabled;

    [ObservableProperty] private int _frequencyIndex;

    [ObservableProperty] private string _intervalWeeks = "1";

    [ObservableProperty] private int _endModeIndex;

    [ObservableProperty] private DateTimeOffset? _repeatEndDate;

    [ObservableProperty] private string _occurrenceCountText = "10";

    [ObservableProperty] private string _repeatSummary = "";

    [ObservableProperty] private bool _isSeriesOccurrence;

    [ObservableProperty] private bool _isWeekly;

    [ObservableProperty] private bool _endByDate;

    [ObservableProperty] private bool _endByCount;

    /// <summary>
    /// -1 means no scope chosen. In the scope switches, -1 matches neither case 0 nor case 1, so it
    /// takes the default branch, which acts on the entire series.
    /// </summary>
    [ObservableProperty] private int _scopeIndex = -1;

    [ObservableProperty] private bool _canDelete;

    public event Action? RequestClose;

    /// <summary>
    /// Opens a new appointment (<paramref name="existing"/> null) or an existing one;
    /// <paramref name="cases"/> are the cases offered, in list order. An occurrence of a series
    /// loads its series and offers the scopes of a series edit.
    /// </summary>
    public AppointmentEditorViewModel(IDataStore store, List<CaseOption> cases, Appointment? existing = null)
    {
        _store = store;
        _cases = cases;
        _isNew = existing is null;
        // A new appointment starts on today's date, with its other values left at their defaults.
        _entity = existing ?? new Appointment { Date = DateOnly.FromDateTime(DateTime.Today) };
        _series = new AppointmentSeriesService(store, App.Services!.GetRequiredService<IClock>());
        HeaderText = _isNew ? Localizer.T("Editor_NewAppointment") : Localizer.T("Editor_EditAppointment");
        CaseNames = cases.Select(c => c.Name).ToArray();
        Kinds = DomainLabels.AppointmentKinds;
        Frequencies = [Localizer.T("Appt_RepeatDaily"), Localizer.T("Appt_RepeatWeekly"), Localizer.T("Appt_RepeatMonthly")];
        EndModes = [Localizer.T("Appt_RepeatEndModeDate"), Localizer.T("Appt_RepeatEndModeCount")];
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        Weekdays = new ObservableCollection<EditorWeekdayOption>(
            new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday }
                .Select(d => new EditorWeekdayOption(d, culture.DateTimeFormat.GetAbbreviatedDayName(d))));
        // Toggling any weekday chip refreshes the repeat summary.
        foreach (var day in Weekdays) day.PropertyChanged += (_, _) => UpdateRepeatSummary();

        // FindIndex returns -1 when the appointment's case is not in the list, and Math.Max turns
        // that into the first case. With an empty list the index is 0, which SaveAsync rejects
        // because it is not below Count.
        _caseIndex = Math.Max(0, cases.FindIndex(c => c.Id == _entity.CaseId));
        // The kind picker index is taken as the enum's numeric value. BuildSeries and SaveAsync
        // cast it back the same way.
        _kindIndex = (int)_entity.Kind;
        _date = EditorHelpers.ToDto(_entity.Date);
        // New appointments begin with empty times. On save, these fall back to 09:00 and 10:00.
        _start = _isNew ? null : _entity.PlannedStart.ToTimeSpan();
        _end = _isNew ? null : _entity.PlannedEnd.ToTimeSpan();
        _location = _entity.Location ?? "";
        _reminder = _entity.ReminderMinutesBefore?.ToString() ?? "";
        // Matches the default EndModeIndex of 0, because assigning the backing field does not run
        // OnEndModeIndexChanged.
        _endByDate = true;
        // Series occurrences are deleted through DeleteSeriesAsync. LoadSeriesAsync re-enables
        // plain delete if the series turns out to be missing.
        _canDelete = !_isNew && _entity.SeriesId is null;

        DefaultsLoaded = _isNew ? ApplyDefaultReminderAsync() : Task.CompletedTask;
        if (_entity.SeriesId is { } seriesId)
        {
            // Three scopes are offered at first. ApplyEditingSeries may reduce them to two once
            // the series start date is known.
            ScopeOptions = [Localizer.T("Appt_SeriesScopeSingle"), Localizer.T("Appt_SeriesScopeFollowing"), Localizer.T("Appt_SeriesScopeEntire")];
            // Not awaited: the series loads in the background while the dialog opens.
            _ = LoadSeriesAsync(seriesId);
        }
    }

    public string HeaderText { get; }
    public string[] CaseNames { get; }
    public string[] Kinds { get; }
    public string[] Frequencies { get; }
    public string[] EndModes { get; }
    public string[] ScopeOptions { get; private set; } = [];
    public ObservableCollection<EditorWeekdayOption> Weekdays { get; }

    /// <summary>
    /// Maps validation codes from AppointmentSeriesService.Validate to localized text. Both
    /// end-mode codes share one message, and any unknown code gets the generic error.
    /// </summary>
    private static string RecurrenceErrorText(string code) => code switch
    {
        "recurrence.interval_invalid" => Localizer.T("Recurrence_IntervalInvalid"),
        "recurrence.weekdays_invalid" => Localizer.T("Recurrence_WeekdaysInvalid"),
        "recurrence.end_missing" or "recurrence.end_ambiguous" => Localizer.T("Recurrence_EndInvalid"),
        "recurrence.end_before_start" => Localizer.T("Recurrence_EndBeforeStart"),
        "recurrence.count_invalid" => Localizer.T("Recurrence_CountInvalid"),
        "recurrence.horizon_exceeded" => Localizer.T("Recurrence_HorizonExceeded"),
        "recurrence.too_many_occurrences" => Localizer.T("Recurrence_TooMany"),
        _ => Localizer.T("Common_Error"),
    };

    /// <summary>
    /// True only when a feature gate is registered and it enables scheduling.
    /// </summary>
    public bool SchedulingAvailable
        => (App.Services.GetService(typeof(IFeatureGate)) as IFeatureGate)?.IsEnabled(LicenseFeature.Scheduling) == true;

    [RelayCommand]
    private async Task FindTimeAsync()
    {
        if (!SchedulingAvailable) return;
        var lifetime = Avalonia.Application.Current?.ApplicationLifetime as
            Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
        var owner = lifetime?.Windows.FirstOrDefault(c => c.IsActive) ?? lifetime?.MainWindow;
        if (owner is null) return;

        // Guid.Empty stands for "no case bound" when CaseIndex is out of range.
        var bound = CaseIndex >= 0 && CaseIndex < _cases.Count ? _cases[CaseIndex].Id : Guid.Empty;
        var vm = new SchedulingViewModel(_store, App.Services.GetRequiredService<IClock>());
        var window = new SchedulingWindow { DataContext = vm };
        vm.RequestClose += () => window.Close();
        // When a case is bound, the search is restricted to that case. An existing appointment
        // passes its own id to the search.
        await vm.LoadAsync(bound == Guid.Empty ? null : bound, bound != Guid.Empty, _isNew ? null : _entity.Id);
        await window.ShowDialog(owner);

        var slot = vm.Picked;
        if (slot is null) return;
        // A slot picked for a different case than the bound one is ignored, and the fields stay
        // unchanged.
        if (bound != Guid.Empty && vm.PickedCaseId != bound) return;

        // The picked date is combined with the machine's current UTC offset, and the times come
        // from the slot's time of day.
        Date = new DateTimeOffset(slot.Start.Date, DateTimeOffset.Now.Offset);
        Start = slot.Start.TimeOfDay;
        End = slot.End.TimeOfDay;
        UpdateRepeatSummary();
    }

    /// <summary>
    /// The store call may finish off the UI thread, so both results are applied through the
    /// dispatcher. A missing series makes the appointment deletable as a single entry.
    /// </summary>
    private async Task LoadSeriesAsync(Guid seriesId)
    {
        _editingSeries = await _store.AppointmentSeries.GetAsync(seriesId);
        if (_editingSeries is null)
        {
            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess()) CanDelete = true;
            else Avalonia.Threading.Dispatcher.UIThread.Post(() => CanDelete = true);
            return;
        }

        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess()) ApplyEditingSeries();
        else Avalonia.Threading.Dispatcher.UIThread.Post(ApplyEditingSeries);
    }

    /// <summary>
    /// Called only after _editingSeries has been set to a non-null series. It copies the series
    /// rule into the repeat fields, and each assignment triggers a summary refresh.
    /// </summary>
    private void ApplyEditingSeries()
    {
        var series = _editingSeries!;
        IsSeriesOccurrence = true;
        RepeatEnabled = true;
        FrequencyIndex = (int)series.Frequency;
        IntervalWeeks = series.Interval.ToString();
        foreach (var day in Weekdays)
            day.IsSelected = RecurrencePlanner.MaskContains(series.WeekdaysMask, day.Day);
        if (series.EndDate is { } end)
        {
            EndModeIndex = 0;
            RepeatEndDate = EditorHelpers.ToDto(end);
        }
        else if (series.OccurrenceCount is { } count)
        {
            EndModeIndex = 1;
            OccurrenceCountText = count.ToString();
        }
        // If this occurrence falls on or before the series start, "this and following" would cover
        // the whole series, so only the single and entire options remain.
        if ((_entity.SeriesOccurrenceDate ?? _entity.Date) <= series.StartDate)
            ScopeOptions = [Localizer.T("Appt_SeriesScopeSingle"), Localizer.T("Appt_SeriesScopeEntire")];
        // ScopeOptions is a plain property, so the change is announced by hand. It is raised even
        // when the list is unchanged.
        OnPropertyChanged(nameof(ScopeOptions));
        UpdateRepeatSummary();
    }

    /// <summary>
    /// Invalid interval or count text falls back to 1 or 10 for display. For example, weekly,
    /// IntervalWeeks "2" and Mon and Wed selected produce the WeeklyN text filled with 2 and "Mon,
    /// Wed", joined by " · " to the end text.
    /// </summary>
    private void UpdateRepeatSummary()
    {
        if (!RepeatEnabled) { RepeatSummary = ""; return; }
        var interval = int.TryParse(IntervalWeeks, out var n) && n > 0 ? n : 1;
        var days = string.Join(", ", Weekdays.Where(w => w.IsSelected).Select(w => w.Label));
        var units = FrequencyIndex == 0 ? Localizer.T("Appt_RepeatDaily")
            : FrequencyIndex == 2 ? string.Format(Localizer.T("Appt_RepeatSummaryMonthly"), EditorHelpers.ToDate(Date).Day)
            : interval == 1 ? string.Format(Localizer.T("Appt_RepeatSummaryWeekly"), days)
            : string.Format(Localizer.T("Appt_RepeatSummaryWeeklyN"), interval, days);
        var ends = EndModeIndex == 0
            ? string.Format(Localizer.T("Appt_RepeatUntil"), EditorHelpers.ToDate(RepeatEndDate).ToString("d"))
            : string.Format(Localizer.T("Appt_RepeatTimes"), int.TryParse(OccurrenceCountText, out var c) && c > 0 ? c : 10);
        RepeatSummary = $"{units} · {ends}";
    }

    /// <summary>
    /// Builds a series from the current fields. Interval and weekday mask are kept only for weekly
    /// frequency; otherwise they become 1 and 0. For example, Monday and Friday selected give the
    /// OR of their two WeekdayBit values.
    /// </summary>
    private AppointmentSeries BuildSeries(Guid? existingId, DateOnly startDate)
    {
        var freq = (RecurrenceFrequency)FrequencyIndex;
        var mask = 0;
        foreach (var day in Weekdays.Where(w => w.IsSelected))
            mask |= RecurrencePlanner.WeekdayBit(day.Day);

        var series = new AppointmentSeries
        {
            CaseId = _entity.CaseId,
            MeasureId = _editingSeries?.MeasureId ?? _entity.MeasureId,
            Kind = (AppointmentKind)KindIndex,
            PlannedStart = TimeOnly.FromTimeSpan(Start ?? new TimeSpan(9, 0, 0)),
            PlannedEnd = TimeOnly.FromTimeSpan(End ?? new TimeSpan(10, 0, 0)),
            Location = EditorHelpers.Clean(Location),
            ReminderMinutesBefore = int.TryParse(Reminder, out var reminder) && reminder > 0 ? reminder : null,
            Frequency = freq,
            Interval = freq == RecurrenceFrequency.Weekly && int.TryParse(IntervalWeeks, out var n) && n > 0
                ? n
                : 1,
            WeekdaysMask = freq == RecurrenceFrequency.Weekly ? mask : 0,
            StartDate = startDate,
            EndDate = EndModeIndex == 0 ? EditorHelpers.ToDate(RepeatEndDate) : null,
            OccurrenceCount = EndModeIndex == 1 && int.TryParse(OccurrenceCountText, out var count) && count > 0
                ? count
                : EndModeIndex == 1 ? 10 : null,
            TimeZoneId = TimeZoneInfo.Local.Id,
        };
        // Passing an id keeps the existing series identity, which the entire-series update depends
        // on.
        if (existingId is { } id) series.Id = id;
        return series;
    }

    [RelayCommand]
    private void Cancel()
    {
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The case must be a valid index into the list; otherwise the entity is left untouched.
        if (CaseIndex < 0 || CaseIndex >= _cases.Count)
        {
            Error = Localizer.T("Editor_ErrCase");
            return;
        }

        _entity.CaseId = _cases[CaseIndex].Id;
        _entity.Kind = (AppointmentKind)KindIndex;
        _entity.Date = EditorHelpers.ToDate(Date);
        _entity.PlannedStart = TimeOnly.FromTimeSpan(Start ?? new TimeSpan(9, 0, 0));
        _entity.PlannedEnd = TimeOnly.FromTimeSpan(End ?? new TimeSpan(10, 0, 0));
        _entity.Location = EditorHelpers.Clean(Location);
        // Reminder text that does not parse as an integer clears the reminder.
        _entity.ReminderMinutesBefore = int.TryParse(Reminder, out var reminder) ? reminder : null;

        // Only new appointments with a case and no measure get one, chosen by
        // MeasureService.AutoSelect from the case's measures. It may still be null.
        if (_isNew && _entity.MeasureId is null && _entity.CaseId != Guid.Empty)
        {
            var available = await _store.GetMeasuresForCaseAsync(_entity.CaseId);
            _entity.MeasureId = MeasureService.AutoSelect(available)?.Id;
        }

        // Editing an occurrence of a loaded series never creates a second series. The dialog stays
        // open if validation fails.
        if (IsSeriesOccurrence && _editingSeries is not null)
        {
            if (await SaveSeriesOccurrenceAsync())
                RequestClose?.Invoke();
            return;
        }

        // A standalone appointment with repeat turned on becomes the first occurrence of a new
        // series that starts on its date.
        if (RepeatEnabled)
        {
            var series = BuildSeries(existingId: null, startDate: _entity.Date);
            var error = _series.Validate(series);
            if (error is not null) { Error = RecurrenceErrorText(error); return; }
            // An existing appointment is linked to the new series id and its occurrence date
            // before the series is created. A new appointment is written only through CreateAsync.
            if (!_isNew)
            {
                _entity.SeriesId = series.Id;
                _entity.SeriesOccurrenceDate = _entity.Date;
                await _store.Appointments.UpsertAsync(_entity);
            }
            await _series.CreateAsync(series);
            RequestClose?.Invoke();
        }
        else
        {
            await _store.Appointments.UpsertAsync(_entity);
            RequestClose?.Invoke();
        }
    }

    private async Task<bool> SaveSeriesOccurrenceAsync()
    {
        var existing = _editingSeries!;
        var occurrenceDate = _entity.SeriesOccurrenceDate ?? _entity.Date;

        // Turning repeat off detaches the series and makes this appointment a standalone entry
        // again.
        if (!RepeatEnabled)
        {
            await _series.DetachSeriesAsync(existing);
            _entity.SeriesId = null;
            _entity.SeriesOccurrenceDate = null;
            _entity.IsSeriesException = false;
            await _store.Appointments.UpsertAsync(_entity);
            return true;
        }

        // With two options, index 1 means "entire", so it is mapped to 2. For example,
        // ScopeOptions of length 2 with ScopeIndex 1 gives scope 2.
        var scope = ScopeOptions.Length == 2 && ScopeIndex == 1 ? 2 : ScopeIndex;
        switch (scope)
        {
            // Only this occurrence changes. It is kept in the series but marked as an exception.
            case 0:
                _entity.IsSeriesException = true;
                await _store.Appointments.UpsertAsync(_entity);
                return true;
            // A new series starting at this occurrence's date replaces the rest of the old one. It
            // is validated before anything is written.
            case 1:
                var following = BuildSeries(null, occurrenceDate);
                var followingError = _series.Validate(following);
                if (followingError is not null) { Error = RecurrenceErrorText(followingError); return false; }
                await _series.SplitFollowingAsync(existing, occurrenceDate, following);
                return true;
            // Rewrites the whole series, keeping its id, start date and creation time.
            default:
                var updated = BuildSeries(existing.Id, existing.StartDate);
                updated.CreatedAt = existing.CreatedAt;
                var error = _series.Validate(updated);
                if (error is not null) { Error = RecurrenceErrorText(error); return false; }
                await _series.ApplyToEntireSeriesAsync(updated);
                return true;
        }
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        // Only saved standalone appointments can be deleted here; occurrences use
        // DeleteSeriesAsync. Nothing happens without an active owner window or user confirmation.
        if (_isNew || IsSeriesOccurrence) return;
        var owner = DesktopDialogs.ActiveOwner();
        if (owner is null) return;
        if (!await new ConfirmWindow(
                Localizer.T("Appt_Delete"),
                Localizer.T("Appt_DeleteConfirm"),
                Localizer.T("Common_Delete"),
                Localizer.T("Common_Cancel"),
                destructive: true).ShowDialog<bool>(owner))
            return;

        var service = new AppointmentDeletionService(_store);
        // The deletion service returns a block reason instead of deleting when the appointment is
        // protected. Any reason other than Signed or TimeRecorded is shown as documented.
        var block = await service.DeleteAsync(_entity);
        if (block == AppointmentDeleteBlock.None)
        {
            RequestClose?.Invoke();
            return;
        }

        Error = block switch
        {
            AppointmentDeleteBlock.Signed => Localizer.T("Appt_DeleteBlockedSigned"),
            AppointmentDeleteBlock.TimeRecorded => Localizer.T("Appt_DeleteBlockedTime"),
            _ => Localizer.T("Appt_DeleteBlockedDocumented"),
        };
    }

    [RelayCommand]
    private async Task DeleteSeriesAsync()
    {
        if (_editingSeries is null || _isNew) return;
        var occurrenceDate = _entity.SeriesOccurrenceDate ?? _entity.Date;
        // Uses the same scope mapping as SaveSeriesOccurrenceAsync. The dialog closes after any of
        // the three actions.
        var scope = ScopeOptions.Length == 2 && ScopeIndex == 1 ? 2 : ScopeIndex;
        switch (scope)
        {
            case 0:
                await _series.CancelOccurrenceAsync(_entity);
                break;
            case 1:
                await _series.TruncateFromAsync(_editingSeries, occurrenceDate);
                break;
            default:
                await _series.DeleteSeriesAsync(_editingSeries);
                break;
        }
        RequestClose?.Invoke();
    }

    partial void OnDateChanged(DateTimeOffset? value) => UpdateRepeatSummary();

    partial void OnRepeatEnabledChanged(bool value)
    {
        // When repeat is turned on with no weekday selected, the weekday of the appointment's date
        // is preselected.
        if (value && Weekdays.All(w => !w.IsSelected))
        {
            var weekday = EditorHelpers.ToDate(Date).DayOfWeek;
            foreach (var day in Weekdays) day.IsSelected = day.Day == weekday;
        }

        UpdateRepeatSummary();
    }

    partial void OnFrequencyIndexChanged(int value)
    {
        // These boolean mirrors of the picker indexes are kept in step here, since the constructor
        // sets them directly.
        IsWeekly = value == 1;
        UpdateRepeatSummary();
    }

    partial void OnIntervalWeeksChanged(string value) => UpdateRepeatSummary();

    partial void OnEndModeIndexChanged(int value)
    {
        EndByDate = value == 0;
        EndByCount = value == 1;
        UpdateRepeatSummary();
    }

    partial void OnRepeatEndDateChanged(DateTimeOffset? value) => UpdateRepeatSummary();

    partial void OnOccurrenceCountTextChanged(string value) => UpdateRepeatSummary();
}
