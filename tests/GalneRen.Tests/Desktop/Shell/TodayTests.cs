/*
 * Seeds one case with a task, a deadline, a birthday and two appointments, then reads them back
 * through the Today view model and the reminder path. The reminder window gets its lock state from
 * a closure, so the test can flip that state and call Refresh to see the same window drawn again.
 * Whether a reminder was already shown is stored: a second presenter call and a new service over
 * the same store both find nothing due.
 */
using Avalonia.Headless.XUnit;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>The Today section and the reminder window over the app's own services.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class TodayTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task What_was_entered_elsewhere_shows_today_and_a_due_appointment_is_announced_once()
    {
        var store = Get<IDataStore>();
        var clock = Get<IClock>();
        var today = clock.Today;
        // ApprovalPeriodEnd five days ahead is what the ApprovalEnding deadline below must pick
        // up; the birth date puts the seventh birthday two days from now, and that birthday is
        // expected as the only one in the list.
        var family = new Case { Alias = "Familie Lorenz", Status = CaseStatus.Active, ApprovalPeriodEnd = today.AddDays(5) };
        await store.Cases.UpsertAsync(family);
        await store.Persons.UpsertAsync(new Person { CaseId = family.Id, DisplayName = "Mia Lorenz", BirthDate = today.AddYears(-7).AddDays(2) });
        await store.Tasks.UpsertAsync(new WorkTask { CaseId = family.Id, Title = "Lorenz zurückrufen", DueDate = today });
        await store.Appointments.UpsertAsync(new Appointment
        {
            CaseId = family.Id, Date = today, PlannedStart = new TimeOnly(9, 0), PlannedEnd = new TimeOnly(10, 0),
        });
        // Starts in half an hour, with the reminder an hour before: due now.
        var start = clock.Now.LocalDateTime.AddMinutes(30);
        // Example: now at 14:00 gives a start at 14:30, and 60 minutes before that puts the
        // reminder at 13:30, already past.
        await store.Appointments.UpsertAsync(new Appointment
        {
            CaseId = family.Id, Date = DateOnly.FromDateTime(start), PlannedStart = TimeOnly.FromDateTime(start),
            PlannedEnd = TimeOnly.FromDateTime(start).AddHours(1), Location = "Jugendamt", ReminderMinutesBefore = 60,
        });

        var todayVm = Get<TodayViewModel>();
        await todayVm.ActivateAsync();
        // TimeRangeText uses an en dash between the two times, so the string must match it
        // exactly.
        Assert.Contains(todayVm.Appointments, a => a.Title.EndsWith("Familie Lorenz") && a.TimeRangeText == "09:00–10:00");
        Assert.Contains(todayVm.Tasks, t => t.Title == "Lorenz zurückrufen");
        Assert.Contains(todayVm.Deadlines, d => d.CaseId == family.Id && d.Kind == DeadlineKind.ApprovalEnding);
        Assert.Equal("Mia Lorenz", Assert.Single(todayVm.Birthdays).Name);

        // Locked, the window shows the line without the case; unlocked, with it.
        var reminders = Get<DesktopReminderService>();
        var unlocked = false;
        var presenter = new ReminderPresenter(() => unlocked);
        var window = await presenter.PresentDueAsync(reminders);
        Assert.NotNull(window);
        Assert.DoesNotContain("Familie Lorenz", Assert.Single(window.Lines));
        unlocked = true;
        presenter.Refresh();
        Assert.Contains("Familie Lorenz · Jugendamt", Assert.Single(window.Lines));
        Assert.Null(await presenter.PresentDueAsync(reminders));
        window.Close();

        // A restart reads back what was shown.
        Assert.Empty(await new DesktopReminderService(store, clock).CollectDueAsync());
    }
}
