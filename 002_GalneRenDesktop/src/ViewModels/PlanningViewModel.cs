/*
 * Backs a planning screen with three segments: overview, appointments and tasks. ActivateAsync
 * loads cases, appointments from today to 45 days ahead, overdue past appointments and all tasks
 * into private lists. BuildGroups then turns those lists into titled row groups for the current
 * segment, so switching segments rebuilds the groups without querying the store again. Each
 * command reloads the entity by the row's Id, starts it, ends it, toggles it or edits it in a
 * dialog, saves it, and then calls ActivateAsync so that every list is refreshed. The chosen
 * segment is kept in a static field, so a new instance opens on the segment that was last used.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Planung: Übersicht · Termine · Aufgaben.</summary>
public sealed partial class PlanningViewModel : ViewModelBase, IDesktopSection
{
    /// <summary>
    /// The collection is cleared and refilled in place, so bound views keep observing the same
    /// instance.
    /// </summary>
    public ObservableCollection<PlanningDayGroup> Groups { get; } = new();

    /// <summary>
    /// This is true after a build that produced no group, which happens when every bucket was
    /// empty, because AddGroup drops groups without rows.
    /// </summary>
    [ObservableProperty] private bool _isEmpty;

    /// <summary>0 = Übersicht, 1 = Termine, 2 = Aufgaben.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsOverview), nameof(IsAppointments), nameof(IsTasks), nameof(SegmentLabel))]
    private int _segmentIndex;
    /// <summary>
    /// This field is static, so it is shared by all instances for the life of the process and
    /// remembers the last segment across recreations of this view model.
    /// </summary>
    private static int _sessionSegment;

    public bool IsOverview => SegmentIndex == 0;
    public bool IsAppointments => SegmentIndex == 1;
    public bool IsTasks => SegmentIndex == 2;

    public string SegmentLabel => SegmentIndex switch
    {
        1 => Localizer.T("Planning_Appointments"),
        2 => Localizer.T("Planning_Tasks"),
        _ => Localizer.T("Planning_Overview")
    };

    /// <summary>
    /// The generated setter calls this hook only when the value actually changes. It records the
    /// segment for the next instance and rebuilds from the cached lists only.
    /// </summary>
    partial void OnSegmentIndexChanged(int value)
    {
        _sessionSegment = value;
        BuildGroups();
    }

    public void SelectSegment(int index)
    {
        // Indices outside 0..2 are ignored, so SelectSegment(3) leaves the segment as it is.
        if (index is >= 0 and <= 2) SegmentIndex = index;
    }

    /// <summary>
    /// The segment wraps around: from 2, (2 + 1) % 3 gives 0, which is the overview.
    /// </summary>
    [RelayCommand]
    private void CycleSegment() => SegmentIndex = (SegmentIndex + 1) % 3;

    /// <summary>
    /// The parameter arrives as a string, for example a command parameter. Text that is not numeric
    /// is ignored, and numbers still pass through the range check in SelectSegment.
    /// </summary>
    [RelayCommand]
    private void ShowSegment(string? index)
    {
        if (int.TryParse(index, out var value)) SelectSegment(value);
    }

    private readonly IDataStore _store;
    private readonly IClock _clock;
    private List<Appointment> _appointments = new();
    private List<Appointment> _overdueAppointments = new();
    private List<WorkTask> _tasks = new();
    private Dictionary<Guid, Case> _cases = new();

    public PlanningViewModel(IDataStore store, IClock clock)
    {
        _store = store;
        _clock = clock;
        // Assigning the backing field instead of the property skips OnSegmentIndexChanged, so
        // nothing is built before ActivateAsync has loaded data.
        _segmentIndex = _sessionSegment;
    }

    /// <summary>
    /// Cases are loaded first, and include archived ones, so that CaseName can resolve every Alias
    /// while the groups are built. BuildGroups runs only after all lists are replaced.
    /// </summary>
    public async Task ActivateAsync()
    {
        var today = _clock.Today;
        var cases = await _store.GetCasesAsync(includeArchived: true);
        _cases = cases.ToDictionary(c => c.Id);

        var range = await _store.GetAppointmentsInRangeAsync(today, today.AddDays(45));
        _appointments = range.ToList();
        // Überfällige Termine mit eigenem, kleinem Zeitfenster: sie
        // erscheinen nur in der Überfällig-Gruppe — der große Hauptzeitraum bleibt sauber.
        var pastWindow = await _store.GetAppointmentsInRangeAsync(AttentionBadge.AppointmentWindowStart(today), today.AddDays(-1));
        _overdueAppointments = AttentionBadge.OverdueBeforeToday(pastWindow, _clock.Now.LocalDateTime).ToList();

        // Done tasks are included because the tasks segment shows a Done group.
        var all = await _store.GetAllTasksAsync(includeDone: true);
        _tasks = all.ToList();

        BuildGroups();
    }

    private void BuildGroups()
    {
        // Every build starts from an empty collection, and the switch falls back to the overview
        // for any other index.
        Groups.Clear();
        switch (SegmentIndex)
        {
            case 1: BuildAppointments(); break;
            case 2: BuildTasks(); break;
            default: BuildOverview(); break;
        }
        IsEmpty = Groups.Count == 0;
    }

    private void BuildOverview()
    {
        // Items in agenda.Overdue and agenda.NoDate are rendered with Task!, so only task items
        // are expected there. Overdue appointments come from the separate past window and lead the
        // same group.
        var agenda = PlanningAgenda.Build(_appointments, _tasks, _clock.Now.LocalDateTime);
        AddGroup(Localizer.T("Tasks_Overdue"), _overdueAppointments.Select(PastAppointmentRow)
            .Concat(agenda.Overdue.Select(i => TaskRow(i.Task!))));
        foreach (var day in agenda.Days)
            AddGroup(DayTitle(day.Date), day.Items.Select(i => i.Kind == PlanningItemKind.Task
                ? TaskRow(i.Task!)
                : AppointmentRow(i.Appointment!)));
        if (agenda.NoDate.Count > 0)
            AddGroup(Localizer.T("Tasks_NoDate"), agenda.NoDate.Select(i => TaskRow(i.Task!)));
    }

    private void BuildAppointments()
    {
        // Vergangene Termine als Erstes — mit Datum statt Tageszeit.
        AddGroup(Localizer.T("Tasks_Overdue"), _overdueAppointments.Select(PastAppointmentRow));
        // Groups are ordered by ascending date, and rows within a day are ordered by PlannedStart.
        foreach (var group in _appointments.GroupBy(a => a.Date).OrderBy(g => g.Key))
            AddGroup(DayTitle(group.Key), group.OrderBy(a => a.PlannedStart).Select(AppointmentRow));
    }

    private void BuildTasks()
    {
        // The current time is captured once, so every bucket is classified against the same
        // instant.
        var now = _clock.Now.LocalDateTime;
        var all = _tasks;
        AddGroup(Localizer.T("Tasks_Overdue"), TaskFilter.InBucket(all, TaskBucket.Overdue, now).Select(TaskRow));
        AddGroup(Localizer.T("Tasks_Today"), TaskFilter.InBucket(all, TaskBucket.Today, now).Select(TaskRow));
        AddGroup(Localizer.T("Tasks_Upcoming"), TaskFilter.InBucket(all, TaskBucket.Upcoming, now).Select(TaskRow));
        AddGroup(Localizer.T("Tasks_NoDate"), TaskFilter.InBucket(all, TaskBucket.NoDate, now).Select(TaskRow));
        // The Done group shows at most the first 25 tasks, in the order InBucket returns them.
        AddGroup(Localizer.T("Tasks_Done"), TaskFilter.InBucket(all, TaskBucket.Done, now).Take(25).Select(TaskRow));
    }

    /// <summary>
    /// A group with no rows is discarded, so a heading appears only when it has entries.
    /// </summary>
    private void AddGroup(string title, IEnumerable<PlanningRowVm> rows)
    {
        var group = new PlanningDayGroup(title);
        group.Items.AddRange(rows);
        if (group.Items.Count > 0) Groups.Add(group);
    }

    /// <summary>Datumstitel einer Tagesgruppe.</summary>
    private static string DayTitle(DateOnly date) =>
        date.ToString("dddd, dd.MM.yyyy", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// An empty Guid or an unknown Id yields "", and callers then leave out the " · name" part.
    /// </summary>
    private string CaseName(Guid caseId) =>
        caseId != Guid.Empty && _cases.TryGetValue(caseId, out var c) ? c.Alias : "";

    /// <summary>
    /// Meta is built by joining optional " · " parts, each of which is "" when it does not apply. A
    /// cancelled appointment with a location reads: type label · location · cancelled note. The
    /// running-since time is taken from ActualStart converted to local time.
    /// </summary>
    private PlanningRowVm AppointmentRow(Appointment a)
    {
        var caseName = CaseName(a.CaseId);
        var location = string.IsNullOrEmpty(a.Location) ? "" : $" · {a.Location}";
        var cancelled = a.State == AppointmentState.Cancelled ? $" · {Localizer.T("Planning_Cancelled")}" : "";
        var running = a.State == AppointmentState.Running && a.ActualStart is { } since
            ? $" · {string.Format(Localizer.T("Appt_RunningSince"), since.LocalDateTime.ToString("HH:mm", System.Globalization.CultureInfo.CurrentCulture))}"
            : "";
        var now = _clock.Now;
        var over = a.PlannedEndLocal <= now.LocalDateTime;
        // CanStart also requires that the date is not after today. Because && binds tighter than
        // ||, CanFollowUp is true for Completed or Ended appointments, or for Planned ones whose
        // end has passed.
        return new PlanningRowVm
        {
            Id = a.Id,
            Time = $"{a.PlannedStart:HH\\:mm}–{a.PlannedEnd:HH\\:mm}",
            Title = DomainLabels.Kind(a.Kind) + (caseName.Length > 0 ? $" · {caseName}" : ""),
            Meta = $"{Localizer.T("Planning_TypeAppointment")}{location}{cancelled}{running}",
            TypeLabel = Localizer.T("Planning_TypeAppointment"),
            CanStart = AppointmentWorkflow.CanStart(a) && a.Date <= _clock.Today,
            IsRunning = a.State == AppointmentState.Running,
            CanFollowUp = a.State is AppointmentState.Completed or AppointmentState.Ended
                          || a.State == AppointmentState.Planned && over,
            IsOverdue = AppointmentWorkflow.IsOverdue(a, now.LocalDateTime)
        };
    }

    /// <summary>Vergangener Termin: Datum voranstellen, als überfällig markiert.</summary>
    private PlanningRowVm PastAppointmentRow(Appointment a)
    {
        // Copies the regular row, prefixes the short date to Meta, and forces CanStart off and
        // IsOverdue on, because these appointments lie on past days.
        var row = AppointmentRow(a);
        var date = a.Date.ToString("ddd, dd.MM.", System.Globalization.CultureInfo.CurrentCulture);
        return new PlanningRowVm
        {
            Id = row.Id, Time = row.Time, Title = row.Title, Meta = $"{date} · {row.Meta}",
            TypeLabel = row.TypeLabel, CanStart = false, IsRunning = row.IsRunning,
            CanFollowUp = row.CanFollowUp, IsOverdue = true
        };
    }

    /// <summary>Anzahl der überfälligen Aufgaben/Termine für den Zähler.</summary>
    public static async Task<int> OverdueCountAsync(IDataStore store, IClock clock)
    {
        // This method is static so a counter can be computed without an instance. Open tasks only
        // are loaded, and the appointment range here runs up to today, unlike the overdue window
        // in ActivateAsync, which ends yesterday.
        var now = clock.Now.LocalDateTime;
        var today = DateOnly.FromDateTime(now);
        var tasks = await store.GetAllTasksAsync(includeDone: false);
        var appts = await store.GetAppointmentsInRangeAsync(AttentionBadge.AppointmentWindowStart(today), today);
        return AttentionBadge.PlanningCount(tasks, appts, now);
    }

    [RelayCommand]
    private async Task StartAppointmentAsync(PlanningRowVm? row)
    {
        // Task rows are ignored. The appointment is reloaded and CanStart is checked again,
        // because the row may be stale.
        if (row == null || row.IsTask) return;
        var appointment = await _store.Appointments.GetAsync(row.Id);
        if (appointment == null || !AppointmentWorkflow.CanStart(appointment)) return;
        // Start changes the object in memory, so the upsert is what persists it, and the reload
        // then refreshes the rows.
        new AppointmentWorkflow(_clock).Start(appointment);
        await _store.Appointments.UpsertAsync(appointment);
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task EndAppointmentAsync(PlanningRowVm? row)
    {
        if (row == null || row.IsTask) return;
        await EndAppointmentByIdAsync(row.Id);
    }

    /// <summary>Beendet einen Termin und öffnet danach den Folgedialog.</summary>
    public async Task EndAppointmentByIdAsync(Guid id)
    {
        // The order is: end the appointment, save it, wait for the follow-up dialog to close, then
        // reload. The reload therefore also reflects any time entry saved in the dialog.
        var appointment = await _store.Appointments.GetAsync(id);
        if (appointment == null || !AppointmentWorkflow.CanEnd(appointment)) return;
        new AppointmentWorkflow(_clock).End(appointment);
        await _store.Appointments.UpsertAsync(appointment);
        await OpenFollowUpEditorAsync(appointment);
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task FollowUpAsync(PlanningRowVm? row)
    {
        if (row == null || row.IsTask) return;
        var appointment = await _store.Appointments.GetAsync(row.Id);
        if (appointment == null) return;
        await OpenFollowUpEditorAsync(appointment);
        await ActivateAsync();
    }

    private async Task OpenFollowUpEditorAsync(Appointment appointment)
    {
        // The first stored work-time entry is used. Only when none exists is a draft built, and
        // asDraft tells the editor that the entry is new.
        var existing = (await _store.GetWorkTimeForAppointmentAsync(appointment.Id)).FirstOrDefault();
        var entry = existing;
        var asDraft = false;
        if (entry == null)
        {
            entry = await new AppointmentTimeEntryService(_store, _clock).BuildDraftAsync(appointment);
            asDraft = true;
            // When no draft can be built, an information dialog is shown and no editor opens.
            if (entry == null)
            {
                await ShowConfirmAsync(new ConfirmWindow(Localizer.T("Appt_FollowUp"), Localizer.T("Appt_TimeEntryNoDuration"),
                    Localizer.T("Common_Ok"), Localizer.T("Common_Cancel")));
                return;
            }
        }
        var cases = await _store.GetCasesAsync(includeArchived: true);
        // Archived cases are included here. A case with a blank Alias is shown by the first 8
        // characters of its Id, and the no-case option with Guid.Empty is placed at index 0.
        var caseOptions = cases
            .OrderBy(c => c.Alias, StringComparer.CurrentCultureIgnoreCase)
            .Select(c => new CaseOption(c.Id, string.IsNullOrWhiteSpace(c.Alias) ? c.Id.ToString()[..8] : c.Alias))
            .ToList();
        caseOptions.Insert(0, new CaseOption(Guid.Empty, Localizer.T("Common_NoCase")));
        var activities = await ActivityTypeChoices.ForEntryAsync(_store, entry.ActivityTypeId);
        var settings = await _store.GetSettingsAsync();
        var title = $"{Localizer.T("Appt_FollowUp")} · {DomainLabels.Kind(appointment.Kind)}";
        var editor = new TimeEditorViewModel(_store, caseOptions, activities, entry, settings.ServerUserId,
            asDraft: asDraft, titleOverride: title);
        await editor.InitializeAsync();
        await DesktopDialogs.ShowAsync(new TimeEditorWindow { DataContext = editor });
    }

    private PlanningRowVm TaskRow(WorkTask t)
    {
        // CaseId is nullable here, and a task without a case gets an empty case name.
        var caseName = t.CaseId is { } id ? CaseName(id) : "";
        var due = t.DueDate is { } d
            ? Localizer.T("Tasks_DuePrefix") + d.ToString("d", System.Globalization.CultureInfo.CurrentCulture)
            : Localizer.T("Tasks_NoDue");
        // Time stays "" when there is no DueTime. IsOverdue uses the same bucket rule as the
        // Overdue group in the tasks segment.
        return new PlanningRowVm
        {
            Id = t.Id, IsTask = true,
            Time = t.DueTime is { } dueTime ? dueTime.ToString("HH\\:mm") : "",
            Title = t.Title,
            Meta = $"{Localizer.T("Planning_TypeTask")}" + (caseName.Length > 0 ? $" · {caseName}" : "") + $" · {due}",
            TypeLabel = Localizer.T("Planning_TypeTask"),
            IsDone = t.IsDone,
            IsOverdue = TaskFilter.BucketFor(t, _clock.Now.LocalDateTime) == TaskBucket.Overdue
        };
    }

    private async Task<List<CaseOption>> CaseOptionsAsync()
    {
        // Unlike the follow-up editor, this list skips archived cases. It starts with the no-case
        // entry and then lists cases by Alias, ignoring case under the current culture.
        var options = new List<CaseOption> { new(Guid.Empty, Localizer.T("Common_NoCase")) };
        var cases = await _store.GetCasesAsync(includeArchived: false);
        foreach (var c in cases.OrderBy(c => c.Alias, StringComparer.CurrentCultureIgnoreCase))
            options.Add(new CaseOption(c.Id, c.Alias));
        return options;
    }

    [RelayCommand]
    private async Task NewAppointmentAsync()
    {
        var vm = new AppointmentEditorViewModel(_store, await CaseOptionsAsync());
        var window = new AppointmentEditorWindow { DataContext = vm };
        // The editor asks for closing through RequestClose. The reload after ShowAsync runs
        // whether the dialog saved or was cancelled.
        vm.RequestClose += () => window.Close();
        await DesktopDialogs.ShowAsync(window);
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task NewTaskAsync()
    {
        var vm = new TaskEditorViewModel(_store, await CaseOptionsAsync());
        var window = new TaskEditorWindow { DataContext = vm };
        vm.RequestClose += () => window.Close();
        await DesktopDialogs.ShowAsync(window);
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task EditRowAsync(PlanningRowVm? row)
    {
        // Dispatches on IsTask. Each branch reloads the entity and returns without a reload if it
        // no longer exists.
        if (row == null) return;
        if (row.IsTask)
        {
            var task = await _store.Tasks.GetAsync(row.Id);
            if (task == null) return;
            var vm = new TaskEditorViewModel(_store, await CaseOptionsAsync(), task);
            var window = new TaskEditorWindow { DataContext = vm };
            vm.RequestClose += () => window.Close();
            await DesktopDialogs.ShowAsync(window);
        }
        else
        {
            var appointment = await _store.Appointments.GetAsync(row.Id);
            if (appointment == null) return;
            var vm = new AppointmentEditorViewModel(_store, await CaseOptionsAsync(), appointment);
            var window = new AppointmentEditorWindow { DataContext = vm };
            vm.RequestClose += () => window.Close();
            await DesktopDialogs.ShowAsync(window);
        }
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task ToggleDoneAsync(PlanningRowVm? row)
    {
        if (row == null || !row.IsTask) return;
        var task = await _store.Tasks.GetAsync(row.Id);
        if (task == null) return;
        // Toggles between Open and Done, then saves and reloads so the task moves to its new
        // bucket.
        task.Status = task.IsDone ? WorkTaskStatus.Open : WorkTaskStatus.Done;
        task.CompletedAt = task.IsDone ? DateTimeOffset.Now : null;
        await _store.Tasks.UpsertAsync(task);
        await ActivateAsync();
    }

    private static async Task<bool> ShowConfirmAsync(ConfirmWindow dialog)
    {
        // The owner is the main window of a classic desktop lifetime. The dialog is registered
        // with App for lock tracking before it is shown.
        var owner = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        (Avalonia.Application.Current as App)?.TrackDialogForLock(dialog);
        // Without an owner, the dialog is shown non-modally and false is returned at once.
        // Otherwise the modal result is awaited.
        if (owner == null) { dialog.Show(); return false; }
        return await dialog.ShowDialog<bool>(owner);
    }
}
