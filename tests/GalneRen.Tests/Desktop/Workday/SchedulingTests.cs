/*
 * Sets up tomorrow with a person's external commitment from 8 to 12 and an own appointment from 12
 * to 13, then runs the free-time search for that one day. Participants are awaited through
 * ParticipantsLoaded after LoadAsync before they are read. Choosing a slot closes the search and
 * leaves the pick and its case on the view model for the editor to take.
 */
using Avalonia.Headless.XUnit;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Tests.Desktop.Workday;

/// <summary>The free-time search of the appointment editor over the app's store.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class SchedulingTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task The_first_free_hour_after_a_persons_commitment_and_an_own_appointment_is_proposed()
    {
        var store = Get<IDataStore>();
        var day = Get<IClock>().Today.AddDays(1);
        var family = new Case { Alias = "Familie Weber" };
        var mother = new Person { CaseId = family.Id, DisplayName = "Sandra Weber" };
        await store.Cases.UpsertAsync(family);
        await store.Persons.UpsertAsync(mother);
        await store.ExternalCommitments.UpsertAsync(new ExternalCommitment
        {
            CaseId = family.Id, PersonId = mother.Id, Date = day, StartTime = new TimeOnly(8, 0), EndTime = new TimeOnly(12, 0),
        });
        await store.Appointments.UpsertAsync(new Appointment
        {
            Date = day, PlannedStart = new TimeOnly(12, 0), PlannedEnd = new TimeOnly(13, 0),
        });

        // Without a licence the editor offers no search; the search itself is the window's.
        Assert.False(new AppointmentEditorViewModel(store, [new(family.Id, family.Alias)]).SchedulingAvailable);
        var scheduling = new SchedulingViewModel(store, Get<IClock>());
        await scheduling.LoadAsync(family.Id, lockCase: true);
        await scheduling.ParticipantsLoaded;
        Assert.Equal("Sandra Weber", Assert.Single(scheduling.Participants).Name);
        // From and Until are the same midnight, which limits the search to that day;
        // IncludeWeekend keeps the day in the search when tomorrow is a Saturday or Sunday.
        scheduling.From = scheduling.Until = new DateTimeOffset(day.ToDateTime(TimeOnly.MinValue));
        scheduling.IncludeWeekend = true;
        await scheduling.SearchCommand.ExecuteAsync(null);

        // The day is busy from 8:00 to 13:00 in total, so the first one-hour slot must be
        // 13:00–14:00 and no slot may start earlier.
        var first = scheduling.Slots[0];
        Assert.Equal(day.ToDateTime(new TimeOnly(13, 0)), first.Start);
        Assert.Equal(day.ToDateTime(new TimeOnly(14, 0)), first.End);
        Assert.All(scheduling.Slots, s => Assert.True(s.Start.Hour >= 13));

        // Taking a proposal hands it back to the editor that opened the search.
        var closed = false;
        scheduling.RequestClose += () => closed = true;
        scheduling.UseCommand.Execute(first);
        Assert.True(closed);
        Assert.Equal((first, family.Id), (scheduling.Picked, scheduling.PickedCaseId));
    }
}
