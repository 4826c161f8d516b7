/*
 * Builds the "today" dashboard. ActivateAsync reads cases, the next appointment, today's
 * appointments, open follow-ups, undone tasks, deadline alerts and near birthdays from the store,
 * then refills each bound collection and sets its Has* flag so the view can hide empty panels. The
 * clock gives both the date treated as today and the instant used to find the next appointment and
 * to mark items overdue. Commands open editor dialogs, the birthdays window or the shell's case
 * view. The edit and toggle commands call ActivateAsync again afterwards, so every list reflects
 * what was saved.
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

public sealed partial class TodayViewModel(IDataStore store, IClock clock) : ViewModelBase, IDesktopSection
{
    [ObservableProperty]
    private string _heading = "Heute";

    [ObservableProperty]
    private string _stats = "";

    [ObservableProperty]
    private bool _hasAppointments;

    [ObservableProperty]
    private bool _hasTasks;

    [ObservableProperty]
    private bool _hasFollowUps;

    [ObservableProperty]
    private bool _hasDeadlines;

    [ObservableProperty]
    private bool _hasBirthdays;

    [ObservableProperty]
    private bool _hasNext;

    [ObservableProperty]
    private string _nextTime = "";

    [ObservableProperty]
    private string _nextTitle = "";

    [ObservableProperty]
    private string _nextSubtitle = "";

    /// <summary>
    /// Id of the appointment in the "next" panel. It is only valid while HasNext is true, which is
    /// why OpenNext checks that flag before using it.
    /// </summary>
    private Guid _nextId;

    public ObservableCollection<BirthdayRow> Birthdays { get; } = [];

    public ObservableCollection<DeadlineRow> Deadlines { get; } = [];

    public ObservableCollection<ApptRow> Appointments { get; } = [];

    public ObservableCollection<ApptRow> FollowUps { get; } = [];

    public ObservableCollection<TaskItemRow> Tasks { get; } = [];

    public async Task ActivateAsync()
    {
        var today = clock.Today;
        Heading = Localizer.T("Today_TodayPrefix") + today.ToString("dddd, dd.MM.yyyy");

        // Archived cases are included so that rows whose case is archived still show its alias.
        // The same dictionary also supplies the case count for Stats.
        var cases = (await store.GetCasesAsync(includeArchived: true)).ToDictionary(c => c.Id, c => c.Alias);
        // Falls back to a dash when the id has no matching case or the case's alias is blank.
        string caseName(Guid id) => cases.TryGetValue(id, out var n) && !string.IsNullOrWhiteSpace(n) ? n : "—";

        // Next up — the single most pressing thing coming.
        var next = await store.GetNextAppointmentAsync(clock.Now);
        if (next is not null)
        {
            _nextId = next.Id;
            // The colons are escaped so they print literally, giving times such as 09:00–10:30.
            NextTime = $"{next.Date:dd.MM.yyyy} · {next.PlannedStart:HH\\:mm}–{next.PlannedEnd:HH\\:mm}";
            NextTitle = DomainLabels.Kind(next.Kind);
            NextSubtitle = caseName(next.CaseId) + (string.IsNullOrWhiteSpace(next.Location) ? "" : " · " + next.Location);
            HasNext = true;
        }
        else
        {
            // Only the flag is cleared here. The text fields and _nextId keep their previous
            // values and are hidden through HasNext.
            HasNext = false;
        }

        // Local wall-clock time. It is used to decide whether appointments and tasks are overdue.
        var now = clock.Now.LocalDateTime;
        var appts = await store.GetAppointmentsForDateAsync(today);
        // Every collection is cleared before it is refilled because ActivateAsync runs again after
        // each edit. Without the clear, rows would be duplicated.
        Appointments.Clear();
        foreach (var a in appts.OrderBy(a => a.PlannedStart))
        {
            Appointments.Add(new ApptRow(a.Id, $"{a.PlannedStart:HH\\:mm}–{a.PlannedEnd:HH\\:mm}",
                DomainLabels.Kind(a.Kind) + " · " + caseName(a.CaseId), AppointmentWorkflow.IsOverdue(a, now)));
        }
        HasAppointments = Appointments.Count > 0;

        var followUps = await store.GetOpenFollowUpsAsync();
        FollowUps.Clear();
        // Only the first 20 follow-ups, in the order the store returns them, are shown. They are
        // never flagged as overdue.
        foreach (var a in followUps.Take(20))
        {
            FollowUps.Add(new ApptRow(a.Id, $"{a.Date:dd.MM.yyyy}", DomainLabels.Kind(a.Kind) + " · " + caseName(a.CaseId), false));
        }
        HasFollowUps = FollowUps.Count > 0;

        var tasks = await store.GetAllTasksAsync(includeDone: false);
        Tasks.Clear();
        // A task without a due date sorts as DateOnly.MaxValue, so it comes after every dated
        // task. At most 50 tasks are listed.
        foreach (var t in tasks.OrderBy(t => t.DueDate ?? DateOnly.MaxValue).Take(50))
        {
            var due = t.DueDate is { } d ? string.Format(Localizer.T("Today_TaskDue"), d.ToString("dd.MM.yyyy")) : Localizer.T("Today_TaskNoDate");
            Tasks.Add(new TaskItemRow(t.Id, t.Title, due, t.IsDone, TaskFilter.BucketFor(t, now) == TaskBucket.Overdue));
        }
        HasTasks = Tasks.Count > 0;

        // Both counts cover everything loaded: all cases including archived ones, and all undone
        // tasks, not just the 50 shown.
        Stats = string.Format(Localizer.T("Today_Stats"), cases.Count, tasks.Count);

        // Deadline alerts, capped so the panel stays glanceable.
        var activeCases = await store.GetCasesAsync(includeArchived: false);
        var alerts = await DeadlineRow.EvaluateAsync(store, activeCases, today);
        Deadlines.Clear();
        foreach (var a in alerts.Take(8))
        {
            Deadlines.Add(DeadlineRow.From(a));
        }
        HasDeadlines = Deadlines.Count > 0;

        // Birthdays due within a week — so they are seen before the date arrives.
        var entries = await BirthdayRows.LoadAsync(store, today);
        Birthdays.Clear();
        // An entry 7 days away is shown and one 8 days away is not. At most six entries appear;
        // the full list is in the birthdays window.
        foreach (var entry in entries.Where(b => b.DaysUntil(today) <= 7).Take(6))
        {
            Birthdays.Add(BirthdayRows.Describe(entry, today));
        }
        HasBirthdays = Birthdays.Count > 0;
    }

    [RelayCommand]
    private async Task OpenBirthday(BirthdayRow? row)
    {
        if (row is null)
        {
            return;
        }

        // The shell is resolved from the app's service provider when the command runs. If
        // App.Services is null or has no shell, the command does nothing.
        if (App.Services?.GetService(typeof(ShellViewModel)) is ShellViewModel shell)
        {
            await shell.OpenCaseAsync(row.CaseId);
        }
    }

    [RelayCommand]
    private async Task ShowBirthdays()
    {
        // A fresh view model is loaded before its window is shown, so the window opens already
        // filled.
        var vm = new BirthdaysViewModel(store, clock);
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new BirthdaysWindow { DataContext = vm });
    }

    [RelayCommand]
    private async Task OpenDeadline(DeadlineRow? row)
    {
        if (row is null)
        {
            return;
        }

        if (App.Services?.GetService(typeof(ShellViewModel)) is ShellViewModel shell)
        {
            await shell.OpenCaseAsync(row.CaseId);
        }
    }

    /// <summary>Cases offered in the editors. Optionally starts with "no case".</summary>
    private async Task<List<CaseOption>> CaseOptionsAsync(bool withNone)
    {
        var cases = await store.GetCasesAsync(includeArchived: true);
        // Options are sorted by alias, ignoring case in the current culture. A case with a blank
        // alias is labelled with the first 8 characters of its Guid string.
        var options = cases.OrderBy(c => c.Alias, StringComparer.CurrentCultureIgnoreCase)
            .Select(c => new CaseOption(c.Id, string.IsNullOrWhiteSpace(c.Alias) ? c.Id.ToString()[..8] : c.Alias))
            .ToList();
        if (withNone)
        {
            // Guid.Empty at index 0 stands for "no case" in the editors.
            options.Insert(0, new CaseOption(Guid.Empty, Localizer.T("Common_NoCase")));
        }

        return options;
    }

    [RelayCommand]
    private async Task OpenNext()
    {
        if (!HasNext)
        {
            return;
        }

        await EditAppointmentByIdAsync(_nextId);
    }

    [RelayCommand]
    private Task EditAppointment(ApptRow? row) =>
        row is null ? Task.CompletedTask : EditAppointmentByIdAsync(row.Id);

    /// <summary>
    /// If the appointment was removed after the list was built, GetAsync finds nothing and no
    /// editor opens.
    /// </summary>
    private async Task EditAppointmentByIdAsync(Guid id)
    {
        var appt = await store.Appointments.GetAsync(id);
        if (appt is null)
        {
            return;
        }

        var vm = new AppointmentEditorViewModel(store, await CaseOptionsAsync(withNone: true), appt);
        await DesktopDialogs.ShowAsync(new AppointmentEditorWindow { DataContext = vm });
        // Reloads the whole dashboard after the dialog is awaited, so edits show up in every
        // panel.
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task EditTask(TaskItemRow? row)
    {
        if (row is null)
        {
            return;
        }

        var task = await store.Tasks.GetAsync(row.Id);
        if (task is null)
        {
            return;
        }

        // A task needs no case, but allowing it here keeps the two windows consistent.
        var vm = new TaskEditorViewModel(store, await CaseOptionsAsync(withNone: true), task);
        await DesktopDialogs.ShowAsync(new TaskEditorWindow { DataContext = vm });
        await ActivateAsync();
    }

    /// <summary>Ticking the box toggles the task there and then — the same direct check-off the Tasks
    /// page offers, not "open it and then find the button".</summary>
    [RelayCommand]
    private async Task ToggleDone(TaskItemRow? row)
    {
        if (row is null)
        {
            return;
        }

        var task = await store.Tasks.GetAsync(row.Id);
        if (task is null)
        {
            return;
        }

        // Flips the task: a done task becomes Open and an open task becomes Done.
        task.Status = task.IsDone ? WorkTaskStatus.Open : WorkTaskStatus.Done;
        // IsDone is read again after the status change, and CompletedAt is set from that value:
        // stamped with the current time or cleared.
        task.CompletedAt = task.IsDone ? DateTimeOffset.Now : null;
        // The task is saved before the reload, so ActivateAsync reads the new state.
        await store.Tasks.UpsertAsync(task);
        await ActivateAsync();
    }
}
