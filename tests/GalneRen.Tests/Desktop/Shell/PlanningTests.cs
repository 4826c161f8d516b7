/*
 * Saves through the appointment and task editors into the shared app store, then reads
 * PlanningViewModel's day groups. Segment 0 puts the overdue task alone in the first group, and
 * OverdueCountAsync counts one. Segment 1 shows the appointments, where a series of three gives
 * three days with one item each.
 */
using Avalonia.Headless.XUnit;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>Planning over the app's store: what the editors save is listed by day, the overdue part counted.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class PlanningTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task A_weekly_series_and_tasks_are_listed_by_day_with_the_overdue_task_first_and_counted()
    {
        var store = Get<IDataStore>();
        var today = Get<IClock>().Today;
        var family = new Case { Alias = "Familie Weber" };
        await store.Cases.UpsertAsync(family);
        // Entry 0 is the empty choice with Guid.Empty, so CaseIndex 1 selects the family.
        List<CaseOption> cases = [new(Guid.Empty, "—"), new(family.Id, family.Alias)];

        // Repeat settings FrequencyIndex 1, EndModeIndex 1 and a count of "3", starting tomorrow,
        // which the test expects to become three occurrences on separate days.
        var appointment = new AppointmentEditorViewModel(store, cases)
        {
            CaseIndex = 1,
            Date = EditorHelpers.ToDto(today.AddDays(1)),
            Start = new TimeSpan(10, 0, 0),
            End = new TimeSpan(11, 0, 0),
            RepeatEnabled = true,
            FrequencyIndex = 1,
            EndModeIndex = 1,
            OccurrenceCountText = "3",
        };
        await appointment.SaveCommand.ExecuteAsync(null);
        // An empty Error means the editor accepted and saved the series.
        Assert.Equal("", appointment.Error);

        // Due two days ago makes this task overdue; the second task has no due date yet must still
        // be listed.
        var overdue = new TaskEditorViewModel(store, cases) { Title = "Bericht schreiben", CaseIndex = 1, HasDue = true, Due = EditorHelpers.ToDto(today.AddDays(-2)) };
        await overdue.SaveCommand.ExecuteAsync(null);
        var open = new TaskEditorViewModel(store, cases) { Title = "Ordner sortieren" };
        await open.SaveCommand.ExecuteAsync(null);

        var planning = Get<PlanningViewModel>();
        // The groups are loaded by ActivateAsync for segment 0; switching to segment 1 below reads
        // new groups without another activation.
        planning.SelectSegment(0);
        await planning.ActivateAsync();

        var first = planning.Groups[0];
        Assert.Equal(Localizer.T("Tasks_Overdue"), first.Title);
        Assert.Equal("Bericht schreiben", Assert.Single(first.Items).Title);
        Assert.Equal(1, await PlanningViewModel.OverdueCountAsync(store, Get<IClock>()));
        Assert.Contains(planning.Groups, g => g.Items.Any(i => i.Title == "Ordner sortieren"));

        planning.SelectSegment(1);
        // Groups made only of appointments are the days; each holds a single occurrence whose
        // title contains the case alias.
        var days = planning.Groups.Where(g => g.Items.All(i => i.IsAppointment)).ToList();
        Assert.Equal(3, days.Count);
        Assert.All(days, d => Assert.Contains("Familie Weber", Assert.Single(d.Items).Title));
    }
}
