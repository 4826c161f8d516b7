/*
 * Fills the local store with sample data built around cases. SeedAsync writes one fixed
 * presentation set. SeedLoadAsync writes many generated cases for volume testing. Both first call
 * store.InitializeAsync, read the clock, the settings' server user id and the activity-type table,
 * and check for file numbers they wrote before, so they skip either the whole set or single load
 * cases. SeedAsync stores each entity through the store's repositories as soon as it is built.
 * SeedLoadAsync collects one case's entities in a list and writes them through the static Upsert
 * inside a transaction callback. All dates are relative to clock.Today, so the data moves with the
 * day it is seeded.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Reporting;
using GalneRen.Core.Services.Travel;

namespace GalneRen.App.Services;

/// <summary>
/// Befüllt die lokale App-Datenbank für Live-Präsentationen mit plausiblen Beispieldaten.
/// </summary>
public sealed class DemoDataService(IDataStore store, IClock clock, ClientSignatureService signatures)
{
    /// <summary>PNG als Platzhalter für die Kundenunterschrift der Demo-Fälle.</summary>
    private const string DemoSignaturePng =
        "iVBORw0KGgoAAAANSUhEUgAAAPAAAABQCAAAAAACIqegAAAB50lEQVR42u2aS7bEIAhEWQT732p60oP++KGKYOJJMXsn+qwriKhtx8PMBCxgAQtYwAIWsIAFLGABC1jAAhawgAUsYAE/Etjf9hBg/7CdgFnF7jcmtoDuFC/dfTkwK9k9Q1weGxbSjStu/FEfHBlgduTf5lD3XHCkgD+GIyRzmc9btgj4ayxg5GbTYPcfxipkm/ICxO2Gse7/eDXEFtHtiJO4/bwJV0FsIX2Ik6gKxhNzdQ4wsQ4H4ma6+9/hBDJrbshCpAI6oHv0NUgczu4W1B2MSt79Dq3uwI4WBWZX00zVZIE7mM+mG3ivh4WF0x4ct/BoTwdxOz0sjBUIPLYq4fN/+4wzQo4Dz5MSXVuAR5JAZu4TGyCc33batRNSSrXaDoO398XghUo7OHc++Gs+/Q/tj4YIH84meQAMl1FQaurrhYDpPfqEgzYVH40mGPDBJ9r0VQp1QTDz8EHUjwlPrbgQ9dm2xF1pLLxnTR6TjRuv8PxWbMbO8Ka8zFPLgqvFewEfO/Nyj2kb85Kvh/vy0s+lm+LqFwACrqmSfM070oXADtjmwE7a5cDsy3jOrgOGT92n2omusIXuqp2oUg9XhmbxGHbX5HO1h6/ZXgpGswIhq7c2lZYCFrCABSxgAQtYwAIWsIDPtxeXPWhGeyI8AgAAAABJRU5ErkJggg==";
    /// <summary>
    /// Looks up the localized text for a key through CoreStrings, so demo names and descriptions
    /// follow the app language; only file numbers, phone numbers and load-test texts stay literal.
    /// </summary>
    private static string Text(string key) => CoreStrings.Get(key);

    /// <summary>Beispielroute durch Dortmund für die Demo-Fahrt.</summary>
    private static readonly (double Latitude, double Longitude)[] DemoRoute =
    [
        (51.51262, 7.48455),
        (51.51281, 7.48102),
        (51.51302, 7.47731),
        (51.51331, 7.47402),
        (51.51388, 7.47231),
        (51.51472, 7.47108),
        (51.51571, 7.46962),
        (51.51664, 7.46803),
        (51.51741, 7.46597),
        (51.51802, 7.46412),
        (51.51893, 7.46385),
        (51.51998, 7.46402),
        (51.52101, 7.46431),
        (51.52197, 7.46458),
        (51.52288, 7.46392),
        (51.52341, 7.46248),
        (51.52386, 7.46102),
        (51.52412, 7.46011),
    ];

    /// <summary>
    /// Fixed id that SeedAsync passes to SeedContactDirectoryAsync as the owner when the settings
    /// carry no ServerUserId.
    /// </summary>
    private static readonly Guid DemoPractitionerId = new("2f1c0d54-90f5-4a35-9a3f-1f0ec2f8a001");

    /// <summary>Demo-Fahrt mit Track; EndedAt ergibt sich aus dem letzten Trackpunkt.</summary>
    private static Trip DemoTrip(DateOnly today, Guid caseId, Guid? owner)
    {
        // Starts the trip at 09:02 local time on the given day and uses the UTC offset that
        // applies on that date, so a day in daylight saving time gets its own offset.
        var started = new DateTimeOffset(today.ToDateTime(new TimeOnly(9, 2)), TimeZoneInfo.Local.GetUtcOffset(today.ToDateTime(new TimeOnly(9, 2))));
        // Each route point is stamped 75 seconds after the one before it. The 18 points therefore
        // span 17 × 75 = 1275 seconds.
        var points = DemoRoute
            .Select((p, i) => new TrackPoint(p.Latitude, p.Longitude, started.AddSeconds(i * 75), 8))
            .ToList();
        // The end time comes from the last point, not from a fixed value. With 18 points it is
        // 09:02 + 21.25 min, and DurationMinutes rounds that to 21.
        var actualEnd = points[^1].Timestamp;
        return new Trip
        {
            CaseId = caseId,
            Date = today,
            StartLocation = Text("Demo_ContactProvider"),
            Destination = "Nordstraße 14, 44135 Dortmund",
            Purpose = Text("Demo_TripPurpose"),
            Kilometers = 3.4d,
            DurationMinutes = (int)Math.Round((actualEnd - started).TotalMinutes),
            Direction = TripDirection.OneWay,
            StartedAt = started,
            EndedAt = actualEnd,
            Track = TrackCodec.Encode(points),
            OwnerUserId = owner,
        };
    }

    /// <summary>Legt die Demo-Daten an; bereits vorhandene Demo-Daten werden übersprungen.</summary>
    public async Task SeedAsync()
    {
        // The store is initialized before any read, so seeding can run on a fresh database.
        await store.InitializeAsync();
        // Archived cases do not count in this check. Archived demo cases are not
        // detected.
        var existing = await store.GetCasesAsync(includeArchived: false);
        // Both fixed file numbers count as a marker: if either one exists among the non-archived
        // cases, the whole method returns and nothing is written, so running it twice does not
        // duplicate the set.
        if (existing.Any(c => c.FileNumber is "26-014" or "26-021")) return;

        var today = clock.Today;
        // The settings' ServerUserId becomes the owner of every work-time entry and of the trip;
        // it may be null.
        var settings = await store.GetSettingsAsync();
        var owner = settings.ServerUserId;
        // Maps each activity type's TechnicalCode to its id for ActivityFor. ToDictionary throws
        // if two types share a code, and a missing code leaves ActivityTypeId null.
        var activityIds = (await store.GetActivityTypesAsync())
            .ToDictionary(a => a.TechnicalCode, a => a.Id, StringComparer.Ordinal);

        // Main demo case with a monthly quota of 300 approved minutes and an approval period that
        // ends 18 days from today, so quota and deadline views have something to show.
        var nord = new Case
        {
            Alias = Text("Demo_CaseNorth"),
            FileNumber = "26-014",
            HelpType = HelpType.OutreachFamilyWork,
            Status = CaseStatus.Active,
            StartDate = today.AddMonths(-3),
            ColorHex = "#0E6E77",
            ApprovedMinutes = 300,
            QuotaPeriod = QuotaPeriod.Monthly,
            ApprovalPeriodStart = today.AddMonths(-3),
            ApprovalPeriodEnd = today.AddDays(18),
            CaseworkerName = Text("Demo_CaseworkerNorth"),
            CaseworkerContact = "030 123456-78",
            KeyInformation = Text("Demo_KeyInfoNorth"),
        };
        // Second fixed case, without a quota or approval period.
        var west = new Case
        {
            Alias = Text("Demo_CaseWest"),
            FileNumber = "26-021",
            HelpType = HelpType.FamilySupport,
            Status = CaseStatus.Active,
            StartDate = today.AddMonths(-1),
            ColorHex = "#3A7D5C",
            CaseworkerName = Text("Demo_CaseworkerWest"),
            KeyInformation = Text("Demo_KeyInfoWest"),
        };
        // Both cases are stored before their persons, appointments and entries, which all point at
        // them through CaseId.
        await store.Cases.UpsertAsync(nord);
        await store.Cases.UpsertAsync(west);

        // Each case gets a child and one parent, linked by CaseId.
        await store.Persons.UpsertAsync(new Person { CaseId = nord.Id, DisplayName = Text("Demo_PersonChildA"), Role = ParticipantRole.Child });
        await store.Persons.UpsertAsync(new Person { CaseId = nord.Id, DisplayName = Text("Demo_PersonMother"), Role = ParticipantRole.Mother });
        await store.Persons.UpsertAsync(new Person { CaseId = west.Id, DisplayName = Text("Demo_PersonChildB"), Role = ParticipantRole.Child });
        await store.Persons.UpsertAsync(new Person { CaseId = west.Id, DisplayName = Text("Demo_PersonFather"), Role = ParticipantRole.Father });

        // Only the exact value "1" switches to fixed times; any other value or an unset variable
        // keeps the clock-based times.
        var fixedTimes = Environment.GetEnvironmentVariable("FF_SCREENSHOT") == "1";

        // Der erste Termin liegt kurz nach der aktuellen Uhrzeit.
        // Im Screenshot-Lauf bleiben die Zeiten fix, damit die Bilder reproduzierbar sind.
        var firstUpcomingHour = fixedTimes
            ? 9
            : Math.Clamp(clock.Now.Hour + 1, 8, 19);

        // The end hour is first + 1, and the clamp keeps first at no more than 19, so the end
        // stays at 20:30 or earlier. Example: at 14:xx the visit runs 15:30–16:30.
        var firstAppointment = new Appointment
        {
            CaseId = nord.Id,
            Kind = AppointmentKind.HomeVisit,
            Date = today,
            PlannedStart = new TimeOnly(firstUpcomingHour, 30),
            PlannedEnd = new TimeOnly(firstUpcomingHour + 1, 30),
            Location = Text("Demo_LocationHome"),
            ExpectedTravelMinutes = 15,
            State = AppointmentState.Planned,
        };
        // With this variable set to "1", the first visit is shown as already running, started 12
        // minutes before now; otherwise it stays planned.
        if (Environment.GetEnvironmentVariable("FF_DEMO_RUNNING") == "1")
        {
            firstAppointment.State = AppointmentState.Running;
            firstAppointment.ActualStart = clock.Now.AddMinutes(-12);
        }
        await store.Appointments.UpsertAsync(firstAppointment);
        // Without fixed times this starts three hours after the first visit's hour. The Math.Min
        // caps keep both hours inside the valid TimeOnly range. Example: at 14:xx first is 15, so
        // it runs 18:00–20:00. At 23:xx first is clamped to 19, giving min(22, 20)=20:00 to
        // min(24, 22)=22:00; without the cap the end hour would be 24 and would not be a valid
        // time.
        await store.Appointments.UpsertAsync(new Appointment
        {
            CaseId = west.Id,
            Kind = AppointmentKind.Counselling,
            Date = today,
            PlannedStart = new TimeOnly(fixedTimes ? 13 : Math.Min(firstUpcomingHour + 3, 20), 0),
            PlannedEnd = new TimeOnly(fixedTimes ? 15 : Math.Min(firstUpcomingHour + 5, 22), 0),
            Location = Text("Demo_LocationCenter"),
            State = AppointmentState.Planned,
        });

        // Erledigter Termin von gestern, dazu Arbeits- und Fahrtzeiten.
        var yesterday = today.AddDays(-1);
        // Ended visit from yesterday. Its actual start and end are taken from the current time
        // minus one day (one hour apart), not from the planned slot.
        var endedAppointment = new Appointment
        {
            CaseId = nord.Id,
            Kind = AppointmentKind.HomeVisit,
            Date = yesterday,
            PlannedStart = new TimeOnly(11, 0),
            PlannedEnd = new TimeOnly(12, 0),
            ActualStart = clock.Now.AddDays(-1).AddHours(-1),
            ActualEnd = clock.Now.AddDays(-1),
            State = AppointmentState.Ended,
            Outcome = AppointmentOutcome.TookPlace,
        };
        // The appointment is stored first, so the following work entry can reference its Id
        // through AppointmentId.
        await store.Appointments.UpsertAsync(endedAppointment);
        // Every work entry goes through the local UpsertWorkTimeAsync, which stamps the owner
        // before storing; ActivityFor turns the entry kind into an activity type id or null.
        await UpsertWorkTimeAsync(new WorkTimeEntry
        {
            CaseId = nord.Id,
            AppointmentId = endedAppointment.Id,
            Kind = WorkTimeKind.DirectContact,
            ActivityTypeId = ActivityFor(WorkTimeKind.DirectContact),
            Date = yesterday,
            Minutes = 60,
            IsAutoGenerated = true,
            ContactMode = ContactMode.FaceToFace,
            StartTime = new TimeOnly(11, 0),
            EndTime = new TimeOnly(12, 0),
            ActivityDescription = Text("Demo_ActivityPlanning"),
        });
        // Documentation time with no start or end time, only a minute count.
        await UpsertWorkTimeAsync(new WorkTimeEntry
        {
            CaseId = nord.Id,
            Kind = WorkTimeKind.Documentation,
            ActivityTypeId = ActivityFor(WorkTimeKind.Documentation),
            Date = yesterday,
            Minutes = 90,
            ContactMode = ContactMode.Indirect,
            ActivityDescription = Text("Demo_ActivityNetworkDoc"),
        });
        // The trip is dated today and stored before the travel entry that links to it through
        // TripId.
        var trip = DemoTrip(today, nord.Id, owner);
        await store.Trips.UpsertAsync(trip);
        // Travel entry of 25 minutes tied to today's trip.
        await UpsertWorkTimeAsync(new WorkTimeEntry
        {
            CaseId = nord.Id,
            Kind = WorkTimeKind.Travel,
            ActivityTypeId = ActivityFor(WorkTimeKind.Travel),
            Date = today,
            Minutes = 25,
            ContactMode = ContactMode.Indirect,
            TripId = trip.Id,
        });

        // Arbeitszeit für den Fall 26-021.
        await UpsertWorkTimeAsync(new WorkTimeEntry
        {
            CaseId = west.Id,
            Kind = WorkTimeKind.DirectContact,
            ActivityTypeId = ActivityFor(WorkTimeKind.DirectContact),
            Date = today,
            Minutes = 75,
            ContactMode = ContactMode.FaceToFace,
            StartTime = new TimeOnly(8, 15),
            EndTime = new TimeOnly(9, 30),
            ActivityDescription = Text("Demo_ActivityRoutine"),
        });

        // Gruppenarbeit.
        await UpsertWorkTimeAsync(new WorkTimeEntry
        {
            CaseId = nord.Id,
            Kind = WorkTimeKind.Phone,
            ActivityTypeId = ActivityFor(WorkTimeKind.Phone),
            Date = today,
            Minutes = 20,
            ContactMode = ContactMode.Indirect,
            ActivityDescription = Text("Demo_ActivitySchoolTalk"),
        });

        // Weitere Netzwerkarbeit von heute.
        await UpsertWorkTimeAsync(new WorkTimeEntry
        {
            CaseId = nord.Id,
            Kind = WorkTimeKind.Documentation,
            ActivityTypeId = ActivityFor(WorkTimeKind.Documentation),
            Date = today,
            Minutes = 35,
            ContactMode = ContactMode.Indirect,
            ActivityDescription = Text("Demo_ActivityNetworkDoc"),
        });

        // Mehrere Wochen mit Arbeitszeiten, damit Berichte und Kontingent echte Zahlen zeigen.
        for (var week = 2; week <= 10; week++)
        {
            var day = today.AddDays(-7 * week);
            // Weekly direct contact going back two to ten weeks. Minutes come out as 90 + (week %
            // 3) × 30: week 2 gives 150, week 3 gives 90, week 4 gives 120. Weeks 3, 6 and 9 are
            // marked signed, and the description alternates between even and odd weeks.
            await UpsertWorkTimeAsync(new WorkTimeEntry
            {
                CaseId = nord.Id,
                Kind = WorkTimeKind.DirectContact,
                ActivityTypeId = ActivityFor(WorkTimeKind.DirectContact),
                Date = day,
                Minutes = 90 + (week % 3) * 30,
                ContactMode = ContactMode.FaceToFace,
                StartTime = new TimeOnly(10, 0),
                EndTime = new TimeOnly(11, 30),
                ActivityDescription = week % 2 == 0 ? Text("Demo_ActivityRoutine") : Text("Demo_ActivityRules"),
                SignatureState = week % 3 == 0 ? SignatureState.Signed : SignatureState.NotSigned,
            });
            // A 30-minute documentation entry on the day after each weekly contact.
            await UpsertWorkTimeAsync(new WorkTimeEntry
            {
                CaseId = nord.Id,
                Kind = WorkTimeKind.Documentation,
                ActivityTypeId = ActivityFor(WorkTimeKind.Documentation),
                Date = day.AddDays(1),
                Minutes = 30,
                ContactMode = ContactMode.Indirect,
                ActivityDescription = Text("Demo_ActivityNextVisit"),
            });
        }

        // Eine Arbeitszeit, die mit der Demo-Unterschrift der Mutter unterzeichnet wird.
        var signedEntry = new WorkTimeEntry
        {
            CaseId = nord.Id,
            Kind = WorkTimeKind.DirectContact,
            ActivityTypeId = ActivityFor(WorkTimeKind.DirectContact),
            Date = today.AddDays(-3),
            Minutes = 75,
            ContactMode = ContactMode.FaceToFace,
            StartTime = new TimeOnly(15, 0),
            EndTime = new TimeOnly(16, 15),
            ActivityDescription = Text("Demo_ActivitySchoolTalk"),
        };
        // The entry is stored before signing, because the signature draft refers to it by Id.
        await UpsertWorkTimeAsync(signedEntry);
        try
        {
            // The embedded Base64 image is decoded and written through SignatureStorage. The
            // stored file name and the raw bytes are both passed to SignAsync together with the
            // case, the entry id and the signer.
            var png = Convert.FromBase64String(DemoSignaturePng);
            var storedSignatureFileName = await SignatureStorage.WriteAsync(png);
            await signatures.SignAsync(new ClientSignatureDraft(
                nord.Id,
                AppointmentId: null,
                [signedEntry.Id],
                Text("Demo_PersonMother"),
                ParticipantRole.Mother,
                storedSignatureFileName,
                png));
        }
        catch (Exception ex)
        {
            // Die Unterschrift ist nur Anschauungsmaterial; die Demo bleibt auch ohne sie nutzbar.
            CrashReporter.Record(ex, "DemoSignature");
        }

        // Held review from one month ago; the goals below link to it by ReviewId.
        var review = new HelpPlanReview
        {
            CaseId = nord.Id,
            Date = today.AddMonths(-1),
            Kind = HelpPlanReviewKind.HelpPlanMeeting,
            Title = Text("Demo_ReviewTitle"),
            Status = HelpPlanReviewStatus.Held,
            Summary = Text("Demo_ReviewSummary"),
            NextReviewDate = today.AddMonths(2),
        };
        await store.HelpPlanReviews.UpsertAsync(review);

        // The three goals form a chain: achieved, then active, then planned. Each later goal names
        // the one before it in PredecessorGoalId, and SortOrder 0–2 sets their order.
        var goal = new Goal
        {
            CaseId = nord.Id,
            Title = Text("Demo_GoalMorning"),
            Status = GoalStatus.Achieved,
            StartDate = today.AddMonths(-3),
            TargetDate = today.AddMonths(-1),
            AchievedDate = today.AddMonths(-1).AddDays(-3),
            ReviewId = review.Id,
            SortOrder = 0,
        };
        var goalSchool = new Goal
        {
            CaseId = nord.Id,
            Title = Text("Demo_GoalSchool"),
            Status = GoalStatus.Active,
            StartDate = today.AddMonths(-1),
            TargetDate = today.AddMonths(2),
            PredecessorGoalId = goal.Id,
            SortOrder = 1,
        };
        var goalNetwork = new Goal
        {
            CaseId = nord.Id,
            Title = Text("Demo_GoalNetwork"),
            Status = GoalStatus.Planned,
            StartDate = today.AddMonths(2),
            TargetDate = today.AddMonths(5),
            PredecessorGoalId = goalSchool.Id,
            SortOrder = 2,
        };
        // Goals are stored in chain order, so each predecessor is written before the goal that
        // points to it.
        await store.Goals.UpsertAsync(goal);
        await store.Goals.UpsertAsync(goalSchool);
        await store.Goals.UpsertAsync(goalNetwork);

        // Open agreement due in three days, with the mother as the responsible party.
        await store.Agreements.UpsertAsync(new Agreement
        {
            CaseId = nord.Id,
            Description = Text("Demo_AgreementSchool"),
            ResponsibleParty = Text("Demo_PersonMother"),
            DueDate = today.AddDays(3),
            Status = AgreementStatus.Open,
        });

        // Draft documentation from yesterday. Its two sections follow and reference it by
        // DocumentationId.
        var doc = new Documentation
        {
            CaseId = nord.Id,
            Type = DocumentationType.Free,
            Status = DocumentationStatus.Draft,
            Title = Text("Demo_DocTitle"),
            Date = yesterday,
            Author = Text("Demo_ProfessionalName"),
        };
        await store.Documentations.UpsertAsync(doc);
        await store.DocumentationSections.UpsertAsync(new DocumentationSection
        {
            DocumentationId = doc.Id,
            Heading = Text("Demo_DocSectionSituation"),
            SortOrder = 0,
            Body = Text("Demo_DocBodySituation"),
        });
        await store.DocumentationSections.UpsertAsync(new DocumentationSection
        {
            DocumentationId = doc.Id,
            Heading = Text("Demo_DocSectionAgreements"),
            SortOrder = 1,
            Body = Text("Demo_DocBodyAgreements"),
        });

        // One task due today, one overdue high-priority task for the second case, and one with no
        // due date.
        await store.Tasks.UpsertAsync(new WorkTask { Title = Text("Demo_TaskReport"), CaseId = nord.Id, DueDate = today });
        await store.Tasks.UpsertAsync(new WorkTask
        {
            Title = Text("Demo_TaskDaycare"),
            CaseId = west.Id,
            DueDate = today.AddDays(-1),
            Priority = TaskPriority.High,
        });
        await store.Tasks.UpsertAsync(new WorkTask { Title = Text("Demo_TaskTravel"), CaseId = nord.Id });

        // Weitere Fälle mit verschiedenen Hilfearten und Status.
        var palette = new[] { "#8A5A44", "#4A5C8A", "#7A4A7D", "#B06A2C", "#2C7DB0", "#5C8A3A", "#8A3A5C", "#3A8A7D", "#6E770E", "#77440E", "#440E77", "#0E7744", "#774A0E", "#0E4477" };
        (string Alias, string FileNumber, HelpType Type, CaseStatus Status, int Approved, int StartedMonthsAgo)[] extras =
        [
            (Text("Demo_CaseSouth"), "26-032", HelpType.EducationalAssistance, CaseStatus.Active, 600, 5),
            (Text("Demo_CaseEast"), "26-035", HelpType.SchoolAccompaniment, CaseStatus.Active, 0, 2),
            (Text("Demo_CaseHill"), "26-041", HelpType.FlexibleHelp, CaseStatus.Active, 1200, 8),
            (Text("Demo_CaseValley"), "26-044", HelpType.Counselling, CaseStatus.Paused, 0, 4),
            (Text("Demo_CaseLake"), "26-047", HelpType.SupervisedContact, CaseStatus.Active, 300, 1),
            (Text("Demo_CaseForest"), "26-050", HelpType.OutreachFamilyWork, CaseStatus.Active, 900, 6),
            (Text("Demo_CaseStone"), "26-053", HelpType.FamilySupport, CaseStatus.Completed, 0, 12),
            (Text("Demo_CaseBrook"), "26-056", HelpType.EducationalAssistance, CaseStatus.Active, 480, 3),
            (Text("Demo_CaseField"), "26-059", HelpType.SchoolAccompaniment, CaseStatus.Completed, 0, 14),
            (Text("Demo_CaseBridge"), "26-062", HelpType.NetworkHelpPlanning, CaseStatus.Active, 0, 2),
            (Text("Demo_CaseShore"), "26-065", HelpType.FlexibleHelp, CaseStatus.Active, 720, 7),
            (Text("Demo_CaseGrove"), "26-068", HelpType.Counselling, CaseStatus.Active, 0, 1),
            (Text("Demo_CaseMoor"), "26-071", HelpType.OutreachFamilyWork, CaseStatus.Completed, 0, 15),
            (Text("Demo_CaseMeadow"), "26-074", HelpType.SupervisedContact, CaseStatus.Active, 360, 4),
        ];
        // Collects only the extras with Active status, in list order, for the appointments and
        // task that follow.
        var activeExtras = new List<Case>();
        for (var i = 0; i < extras.Length; i++)
        {
            var e = extras[i];
            // A positive Approved value becomes the quota in minutes; 0 means no quota and is
            // stored as null.
            var c = new Case
            {
                Alias = e.Alias,
                FileNumber = e.FileNumber,
                HelpType = e.Type,
                Status = e.Status,
                StartDate = today.AddMonths(-e.StartedMonthsAgo),
                ColorHex = palette[i % palette.Length],
                ApprovedMinutes = e.Approved > 0 ? e.Approved : null,
                KeyInformation = Text("Demo_KeyInfoGeneric"),
            };
            await store.Cases.UpsertAsync(c);
            if (e.Status == CaseStatus.Active)
                activeExtras.Add(c);
        }

        // Termine für die ersten aktiven Zusatzfälle in den kommenden Tagen.
        var offsets = new[] { 0, 1, 2, 3, 6 };
        // The loop stops at whichever runs out first, the offsets or the active extras. Case i
        // gets a slot from 10+i to 11+i o'clock on today + offsets[i] and 10 + 5i travel minutes.
        // Example: i = 4 means day +6, 14:00–15:00, 30 min travel. The kind is the integer i % 4
        // cast to AppointmentKind.
        for (var i = 0; i < offsets.Length && i < activeExtras.Count; i++)
        {
            var c = activeExtras[i];
            await store.Appointments.UpsertAsync(new Appointment
            {
                CaseId = c.Id,
                Kind = (AppointmentKind)(i % 4),
                Date = today.AddDays(offsets[i]),
                PlannedStart = new TimeOnly(10 + i, 0),
                PlannedEnd = new TimeOnly(11 + i, 0),
                Location = Text("Demo_LocationOnSite"),
                ExpectedTravelMinutes = 10 + (i * 5),
                State = AppointmentState.Planned,
            });
        }
        // The guard lets the extras list be changed so that no case is active without an index
        // error.
        if (activeExtras.Count > 0)
        {
            await store.Tasks.UpsertAsync(new WorkTask
            {
                Title = Text("Demo_TaskFirstMeeting"),
                CaseId = activeExtras[0].Id,
                DueDate = today.AddDays(1),
            });
        }
        // Contact cards are linked to the server user from the settings or, if there is none, to
        // DemoPractitionerId.
        await SeedContactDirectoryAsync(settings.ServerUserId ?? DemoPractitionerId);

        // Translates a work-time kind to its technical code and then to the stored activity type
        // id; returns null if that code has no activity type.
        Guid? ActivityFor(WorkTimeKind kind) =>
            activityIds.TryGetValue(TimeActivityMigration.CodeForKind(kind), out var id) ? id : null;

        // Sets OwnerUserId on the entry before storing it, so every work-time entry written by
        // SeedAsync carries the same owner.
        Task UpsertWorkTimeAsync(WorkTimeEntry entry)
        {
            entry.OwnerUserId = owner;
            return store.WorkTimeEntries.UpsertAsync(entry);
        }
    }

    /// <summary>
    /// Legt Lastdaten an: die angegebene Zahl an Fällen mit Terminen, Arbeits- und Fahrtzeiten,
    /// Dokumentationen und Aufgaben über die angegebenen Monate.
    /// </summary>
    public async Task SeedLoadAsync(int caseCount, int months = 12)
    {
        // Like SeedAsync, this initializes the store first and works only on non-archived cases.
        await store.InitializeAsync();
        var existing = await store.GetCasesAsync(includeArchived: false);
        // Cases already seeded with a LOAD- number are skipped, so a repeated call only adds
        // missing cases. Archived cases are not found here.
        var seeded = existing.Select(c => c.FileNumber).Where(n => n?.StartsWith("LOAD-", StringComparison.Ordinal) == true)
            .ToHashSet(StringComparer.Ordinal);
        // The load data also depends on the current date, the settings' owner and the
        // activity-type table, read once for all cases.
        var today = clock.Today;
        var settings = await store.GetSettingsAsync();
        var owner = settings.ServerUserId;
        var activityIds = (await store.GetActivityTypesAsync())
            .ToDictionary(a => a.TechnicalCode, a => a.Id, StringComparer.Ordinal);
        // A counter shared by all cases in this call. It counts ended appointments, so every 20th
        // one across the whole run is left undocumented.
        var sequence = 0;
        HelpType[] kinds = [HelpType.OutreachFamilyWork, HelpType.FamilySupport, HelpType.EducationalAssistance, HelpType.FlexibleHelp];

        // File numbers are LOAD-001, LOAD-002 and so on. A number already in the seeded set is
        // skipped, so a repeated call with a larger caseCount only adds the missing cases.
        for (var c = 0; c < caseCount; c++)
        {
            var fileNumber = $"LOAD-{c + 1:000}";
            if (seeded.Contains(fileNumber)) continue;
            var entities = new List<EntityBase>();
            // The help type cycles through the four kinds. Even indexes get a 480-minute monthly
            // quota and odd indexes none.
            var kase = new Case
            {
                Alias = $"Last {c + 1:000}",
                FileNumber = fileNumber,
                HelpType = kinds[c % kinds.Length],
                Status = CaseStatus.Active,
                StartDate = today.AddMonths(-months),
                ColorHex = "#0E6E77",
                ApprovedMinutes = c % 2 == 0 ? 480 : null,
                QuotaPeriod = QuotaPeriod.Monthly,
                KeyInformation = Text("Demo_KeyInfoGeneric"),
            };
            entities.Add(kase);
            entities.Add(new Person { CaseId = kase.Id, DisplayName = $"Kind {c + 1}", Role = ParticipantRole.Child });
            entities.Add(new Person { CaseId = kase.Id, DisplayName = $"Mutter {c + 1}", Role = ParticipantRole.Mother });

            // Walks every day from months back up to 28 days ahead, both ends included, and
            // creates appointments only on the two weekdays chosen below.
            for (var d = today.AddMonths(-months); d <= today.AddDays(28); d = d.AddDays(1))
            {
                // DayOfWeek.Monday plus 0–4 yields Monday to Friday. Case c gets the days at c % 5
                // and (c + 2) % 5. Example: c = 0 gives Monday and Wednesday; c = 3 gives Thursday
                // and Monday.
                if (d.DayOfWeek != DayOfWeek.Monday + (c % 5) && d.DayOfWeek != DayOfWeek.Monday + ((c + 2) % 5)) continue;
                // Start hours run from 8 to 16 depending on c % 9, and each visit lasts 90
                // minutes. Example: c = 8 gives 16:00–17:30.
                var start = new TimeOnly(8 + (c % 9), 0);
                var appointment = new Appointment
                {
                    CaseId = kase.Id,
                    Kind = AppointmentKind.HomeVisit,
                    Date = d,
                    PlannedStart = start,
                    PlannedEnd = start.AddMinutes(90),
                    Location = Text("Demo_LocationHome"),
                    ExpectedTravelMinutes = 15,
                    State = AppointmentState.Planned,
                };
                entities.Add(appointment);
                // Only days before today become ended visits with actual times, a trip, work
                // entries and documentation; today and later days stay planned.
                if (d < today)
                {
                    var startedAt = d.ToDateTime(start);
                    // The offset is taken for that specific date, so past dates across a
                    // daylight-saving change get the offset that applied then.
                    var offset = TimeZoneInfo.Local.GetUtcOffset(startedAt);
                    appointment.State = AppointmentState.Ended;
                    appointment.Outcome = AppointmentOutcome.TookPlace;
                    appointment.ActualStart = new DateTimeOffset(startedAt, offset);
                    appointment.ActualEnd = appointment.ActualStart.Value.AddMinutes(90);
                    // The prefix increment counts this ended appointment before the check, so the
                    // 20th, 40th and further ended appointments are undocumented.
                    appointment.IsDocumented = ++sequence % 20 != 0;

                    var ownRecent = d > today.AddDays(-30);
                    // The trip reuses DemoTrip for that day, so it always starts at 09:02 along
                    // the same route, whatever time the appointment has.
                    var trip = DemoTrip(d, kase.Id, owner);
                    entities.Add(trip);
                    // The direct-contact entry mirrors the 90-minute visit and links to it through
                    // AppointmentId. Unlike SeedAsync, the owner is set inline here.
                    entities.Add(new WorkTimeEntry
                    {
                        CaseId = kase.Id,
                        AppointmentId = appointment.Id,
                        Kind = WorkTimeKind.DirectContact,
                        ActivityTypeId = ActivityFor(WorkTimeKind.DirectContact),
                        Date = d,
                        Minutes = 90,
                        StartTime = start,
                        EndTime = start.AddMinutes(90),
                        IsAutoGenerated = true,
                        ContactMode = ContactMode.FaceToFace,
                        ActivityDescription = Text("Demo_ActivityRoutine"),
                        OwnerUserId = owner,
                        SignatureState = ownRecent && sequence % 4 == 0 ? SignatureState.NotSigned : SignatureState.NotSigned,
                    });
                    // The travel entry is tied both to the appointment and to the trip created
                    // above.
                    entities.Add(new WorkTimeEntry
                    {
                        CaseId = kase.Id,
                        AppointmentId = appointment.Id,
                        Kind = WorkTimeKind.Travel,
                        ActivityTypeId = ActivityFor(WorkTimeKind.Travel),
                        Date = d,
                        Minutes = 25,
                        ContactMode = ContactMode.Indirect,
                        TripId = trip.Id,
                        OwnerUserId = owner,
                        SignatureState = SignatureState.NotSigned,
                    });
                    // Only documented visits get a finalized documentation, dated on the visit
                    // day, with a finalize time equal to the appointment's actual end.
                    if (appointment.IsDocumented)
                    {
                        var doc = new Documentation
                        {
                            CaseId = kase.Id,
                            AppointmentId = appointment.Id,
                            Title = $"Hausbesuch {d:dd.MM.yyyy}",
                            Date = d,
                            Status = DocumentationStatus.Finalized,
                            FinalizedAt = appointment.ActualEnd,
                        };
                        entities.Add(doc);
                        // The body repeats one sentence 12 times, giving each documentation a
                        // realistic text length.
                        entities.Add(new DocumentationSection
                        {
                            DocumentationId = doc.Id,
                            Heading = Text("Demo_ActivityRoutine"),
                            Body = string.Concat(Enumerable.Repeat("Verlauf des Termins mit Beobachtungen und Absprachen. ", 12)),
                            SortOrder = 0,
                        });
                    }
                }
            }

            // Eight tasks per case, due from three days ago to four days ahead. Indexes 0, 3 and 6
            // are done and the other five are open.
            for (var t = 0; t < 8; t++)
            {
                entities.Add(new WorkTask
                {
                    Title = $"Aufgabe {t + 1} zu Fall {c + 1}",
                    CaseId = kase.Id,
                    DueDate = today.AddDays(t - 3),
                    Status = t % 3 == 0 ? WorkTaskStatus.Done : WorkTaskStatus.Open,
                });
            }

            // Everything built for one case is written through one transaction callback. The store
            // is touched once per case, not once per entity.
            await store.RunInTransactionAsync(tx =>
            {
                foreach (var entity in entities) Upsert(tx, entity);
            });
        }

        Guid? ActivityFor(WorkTimeKind kind) =>
            activityIds.TryGetValue(TimeActivityMigration.CodeForKind(kind), out var id) ? id : null;
    }

    /// <summary>
    /// Routes a collected entity to the typed tx.Upsert overload. Any entity type not listed here
    /// throws NotSupportedException with the type name, so a new kind added to the lists needs a
    /// case here as well.
    /// </summary>
    private static void Upsert(IStoreTransaction tx, EntityBase entity)
    {
        switch (entity)
        {
            case Case value: tx.Upsert(value); break;
            case Person value: tx.Upsert(value); break;
            case Appointment value: tx.Upsert(value); break;
            case Trip value: tx.Upsert(value); break;
            case WorkTimeEntry value: tx.Upsert(value); break;
            case Documentation value: tx.Upsert(value); break;
            case DocumentationSection value: tx.Upsert(value); break;
            case WorkTask value: tx.Upsert(value); break;
            default: throw new NotSupportedException(entity.GetType().Name);
        }
    }

    /// <summary>
    /// Writes the contact directory: the user's own card, a substitute's card, and, when an owner
    /// id is given, a substitution for the user.
    /// </summary>
    private async Task SeedContactDirectoryAsync(Guid? ownerUserId)
    {
        // Returns at once if any contact card exists, so the cards are created only once and
        // existing directory data is left alone.
        if (await store.StaffContactCards.CountAsync() > 0) return;
        var settings = await store.GetSettingsAsync();
        // Die eigene Kontaktkarte nutzt den in den Einstellungen gepflegten Namen.
        var professionalName = string.IsNullOrWhiteSpace(settings.ProfessionalName)
            ? Text("Demo_ProfessionalName") : settings.ProfessionalName;
        // Weekday availability: Monday to Thursday 9–12 and Friday 9–11. The same list and address
        // objects are assigned to both cards below.
        var availability = new List<AvailabilitySlot>
        {
            new() { Day = DayOfWeek.Monday, From = new TimeOnly(9, 0), To = new TimeOnly(12, 0) },
            new() { Day = DayOfWeek.Tuesday, From = new TimeOnly(9, 0), To = new TimeOnly(12, 0) },
            new() { Day = DayOfWeek.Wednesday, From = new TimeOnly(9, 0), To = new TimeOnly(12, 0) },
            new() { Day = DayOfWeek.Thursday, From = new TimeOnly(9, 0), To = new TimeOnly(12, 0) },
            new() { Day = DayOfWeek.Friday, From = new TimeOnly(9, 0), To = new TimeOnly(11, 0) },
        };
        var address = new Address
        {
            Street = "Nordstraße", HouseNumber = "14", PostalCode = "44135", City = "Dortmund",
            CountryCode = "DE",
        };
        // Die eigene Kontaktkarte bleibt eine normale Karte, ist aber mit dem eigenen Benutzer verknüpft.
        await store.StaffContactCards.UpsertAsync(new StaffContactCard
        {
            ServerUserId = ownerUserId,
            IsOwn = true,
            DisplayName = professionalName,
            JobTitle = Text("Demo_ContactJobTitle"),
            OrganizationName = Text("Demo_ContactProvider"),
            Department = Text("Demo_ContactDepartment"),
            OfficePhone = "0231 555 1200",
            MobilePhone = "0170 555 1200",
            Email = "kontakt@nordlicht.example",
            Address = address,
            Availability = availability,
            AvailabilityNote = Text("Demo_ContactAvailabilityNote"),
            EmergencyContact = Text("Demo_ContactEmergency"),
            SyncedAt = clock.Now,
        });
        // Ein Kollege als Demo-Vertretung.
        var substituteUserId = Guid.NewGuid();
        // The substitute gets a new random user id on each seeding, and the substitution below
        // refers to that id.
        await store.StaffContactCards.UpsertAsync(new StaffContactCard
        {
            ServerUserId = substituteUserId,
            DisplayName = Text("Demo_ContactSubstituteName"),
            JobTitle = Text("Demo_ContactSubstituteJobTitle"),
            OrganizationName = Text("Demo_ContactProvider"),
            Department = Text("Demo_ContactDepartment"),
            OfficePhone = "0231 555 1233",
            MobilePhone = "0170 555 1233",
            Email = "k.lorenz@nordlicht.example",
            Address = address,
            Availability = availability,
            EmergencyContact = Text("Demo_ContactEmergency"),
            SyncedAt = clock.Now,
        });
        // Die eigene Abwesenheit ist nur sinnvoll, wenn diese Demo einem Server-Benutzer zugeordnet ist.
        if (ownerUserId is not { } absentUserId) return;
        // The substitution covers the owner from two days before now to 26 days after now, with
        // the substitute created above.
        await store.StaffSubstitutions.UpsertAsync(new StaffSubstitution
        {
            ServerId = Guid.NewGuid(),
            AbsentUserId = absentUserId,
            AbsentDisplayName = professionalName,
            SubstituteUserId = substituteUserId,
            SubstituteDisplayName = Text("Demo_ContactSubstituteName"),
            ValidFromUtc = clock.Now.AddDays(-2),
            ValidUntilUtc = clock.Now.AddDays(26),
            Note = Text("Demo_ContactSubstituteNote"),
        });
    }
}
