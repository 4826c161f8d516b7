/*
 * These tests check the scheduling and casework services against fixed inputs. An embedded
 * iCalendar text is read as Berlin-local busy times and then turned into per-day commitments of
 * one person. A work-time entry is edited after signing to see which changes revoke the signature,
 * and the signature hash is checked against its text and image bytes. Four persons and one
 * household are laid out as a family map, and pasted cover sheets and tables are parsed into case
 * drafts. Only the first two tests share state: the Berlin zone and the calendar text.
 */
using GalneRen.Core.Domain;
using GalneRen.Core.Services.CaseImport;
using GalneRen.Core.Services.Casework;
using GalneRen.Core.Services.Reporting;
using GalneRen.Core.Services.Scheduling;
using GalneRen.Scheduling;

namespace GalneRen.Tests.Core;

/// <summary>Calendars, client signatures, the family map and the case import.</summary>
public class SchedulingAndCaseworkTests
{
    /// <summary>
    /// The IANA id must exist in the host's time-zone data. Because this is a static initializer, a
    /// failed lookup stops every test in the class, not only the calendar tests.
    /// </summary>
    private static readonly TimeZoneInfo Berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");

    /// <summary>
    /// The training rule gives Mondays and Thursdays from 2 March, six in all: 2, 5, 9, 12, 16 and
    /// 19 March. EXDATE removes 5 March, which leaves the five checked below. The holiday's DTEND
    /// is exclusive. The cancelled event must not appear at all.
    /// </summary>
    private const string Calendar = """
        BEGIN:VCALENDAR
        VERSION:2.0
        BEGIN:VEVENT
        UID:training
        SUMMARY:Training
        DTSTART;TZID=Europe/Berlin:20260302T160000
        DTEND;TZID=Europe/Berlin:20260302T173000
        RRULE:FREQ=WEEKLY;BYDAY=MO,TH;COUNT=6
        EXDATE;TZID=Europe/Berlin:20260305T160000
        END:VEVENT
        BEGIN:VEVENT
        UID:flight
        SUMMARY:Flug
        DTSTART:20260310T090000Z
        DTEND:20260310T110000Z
        END:VEVENT
        BEGIN:VEVENT
        UID:holiday
        SUMMARY:Ferien
        DTSTART;VALUE=DATE:20260401
        DTEND;VALUE=DATE:20260403
        END:VEVENT
        BEGIN:VEVENT
        UID:off
        SUMMARY:Abgesagt
        STATUS:CANCELLED
        DTSTART:20260311T090000
        DTEND:20260311T100000
        END:VEVENT
        END:VCALENDAR
        """;

    [Fact]
    public void A_calendar_is_read_as_local_busy_times_with_its_recurrences()
    {
        // The window from 1 March to 30 April covers every event in the text, so no occurrence is
        // cut off by the range.
        var window = new IcsImportWindow(new DateOnly(2026, 3, 1), new DateOnly(2026, 4, 30));
        var read = IcsCalendar.Read(Calendar, window, Berlin);

        Assert.True(read.IsUsable);
        var training = read.Events.Where(e => e.Uid == "training").Select(e => e.Start).ToList();
        Assert.Equal(5, training.Count);
        Assert.DoesNotContain(new DateTime(2026, 3, 5, 16, 0, 0), training);
        Assert.Contains(new DateTime(2026, 3, 16, 16, 0, 0), training);
        // 09:00 UTC on 10 March falls before the daylight-saving change, so Berlin is at UTC+1 and
        // the local start is 10:00.
        Assert.Equal(new DateTime(2026, 3, 10, 10, 0, 0), read.Events.Single(e => e.Uid == "flight").Start);
        var holiday = read.Events.Single(e => e.Uid == "holiday");
        Assert.True(holiday.IsAllDay);
        // The all-day end keeps the exclusive DTEND date of 3 April rather than moving it back to
        // the last covered day.
        Assert.Equal(new DateTime(2026, 4, 3), holiday.End);
        Assert.DoesNotContain(read.Events, e => e.Uid == "off");

        // Swapping the weekday rule for a month-day rule only checks that the reader reports it as
        // unsupported. The events that come back in that case are not checked.
        var monthDay = Calendar.Replace("BYDAY=MO,TH;", "BYMONTHDAY=2;");
        Assert.True(IcsCalendar.Read(monthDay, window, Berlin).UsesUnsupportedRules);
    }

    [Fact]
    public void An_imported_calendar_becomes_day_by_day_commitments_of_the_person()
    {
        var caseId = Guid.NewGuid();
        var personId = Guid.NewGuid();
        var result = CalendarImport.Build(Calendar, caseId, personId, "Schule", CalendarSourceKind.File, "schule.ics",
            new DateTimeOffset(2026, 3, 1, 8, 0, 0, TimeSpan.FromHours(1)), Berlin);

        Assert.True(result.IsUsable);
        Assert.All(result.Commitments, c => Assert.Equal(personId, c.PersonId));
        Assert.All(result.Commitments, c => Assert.Equal(result.Calendar.Id, c.CalendarId));
        var holidayDays = result.Commitments.Where(c => c.Title == "Ferien").Select(c => c.Date).ToList();
        // An all-day span from 1 April to an exclusive 3 April yields two commitments, one for 1
        // April and one for 2 April.
        Assert.Equal([new DateOnly(2026, 4, 1), new DateOnly(2026, 4, 2)], holidayDays);
        // Single also proves that the Monday occurrence produces exactly one commitment on 2
        // March, with local times 16:00 to 17:30.
        var monday = result.Commitments.Single(c => c.Date == new DateOnly(2026, 3, 2));
        Assert.Equal((new TimeOnly(16, 0), new TimeOnly(17, 30)), (monday.StartTime, monday.EndTime));
        // Because the holiday yields two commitments, this equality means EventCount counts the
        // per-day commitments, not the five source events.
        Assert.Equal(result.Commitments.Count, result.Calendar.EventCount);
    }

    [Fact]
    public void Changing_signed_content_revokes_the_signature_and_the_hash_binds_the_image()
    {
        var entry = new WorkTimeEntry { Date = new DateOnly(2026, 3, 2), Minutes = 60, SignatureState = SignatureState.Signed, SignatureId = Guid.NewGuid() };
        var original = SignatureGuard.Snapshot(entry);

        // A change in billing status is outside the signed content, so the guard reports no change
        // and keeps the signature.
        entry.BillingStatus = BillingStatus.Billable;
        Assert.False(SignatureGuard.ApplyOnEdit(original, entry));
        Assert.Equal(SignatureState.Signed, entry.SignatureState);

        // Changing the minutes from 60 to 75 alters signed content, so the state falls back to
        // NotSigned and the signature id is cleared.
        entry.Minutes = 75;
        Assert.True(SignatureGuard.ApplyOnEdit(original, entry));
        Assert.Equal(SignatureState.NotSigned, entry.SignatureState);
        Assert.Null(entry.SignatureId);

        var summary = SignatureSummary.Build("Familie Nord", null, [original], new Dictionary<Guid, string>());
        // A single differing image byte changes the hash, and so does one trailing space in the
        // summary text.
        Assert.NotEqual(SignatureSummary.Hash(summary, [1, 2, 3]), SignatureSummary.Hash(summary, [1, 2, 4]));
        Assert.NotEqual(SignatureSummary.Hash(summary, [1, 2, 3]), SignatureSummary.Hash(summary + " ", [1, 2, 3]));
    }

    [Fact]
    public void The_family_map_draws_households_parents_children_and_network()
    {
        var caseId = Guid.NewGuid();
        var home = new Household { CaseId = caseId, DisplayName = "Haushalt Nord" };
        // The helper creates a person of this case with a single role. Household membership
        // defaults to true, so the father and the school pass false explicitly.
        Person P(string name, ParticipantRole role, Guid? household, bool member = true) =>
            new() { CaseId = caseId, DisplayName = name, Role = role, Roles = [role], HouseholdId = household, IsHouseholdMember = member };
        var persons = new[]
        {
            P("Sandra", ParticipantRole.Mother, home.Id),
            P("Mia", ParticipantRole.Child, home.Id),
            P("Thomas", ParticipantRole.Father, null, member: false),
            P("Grundschule Ost", ParticipantRole.School, null, member: false),
        };

        var map = FamilyMapLayout.Build(persons, [home], new DateOnly(2026, 3, 1));

        // Each of the four persons becomes one node.
        Assert.Equal(4, map.Nodes.Count);
        Assert.Equal(3, map.Frames.Count);
        // The mother and the father live apart, and the test expects a separated-partnership edge
        // between them, two parent-child edges and one network edge for the school.
        Assert.Contains(map.Edges, e => e.Kind == FamilyMapEdgeKind.SeparatedPartnership);
        Assert.Equal(2, map.Edges.Count(e => e.Kind == FamilyMapEdgeKind.ParentChild));
        Assert.Single(map.Edges, e => e.Kind == FamilyMapEdgeKind.Network);
        var mother = map.Nodes.Single(n => n.Label == "Sandra");
        var child = map.Nodes.Single(n => n.Label == "Mia");
        // Y grows downward in the layout, so the child is drawn below its mother.
        Assert.True(child.Y > mother.Y);
        Assert.Equal(FamilyMapShape.Institution, map.Nodes.Single(n => n.Label == "Grundschule Ost").Shape);
        // Thomas has no household and is not a member, so he is flagged as outside the household.
        Assert.True(map.Nodes.Single(n => n.Label == "Thomas").OutsideHousehold);
    }

    [Fact]
    public void A_pasted_cover_sheet_yields_a_child_with_date_and_address()
    {
        var document = CaseImportDocument.FromText("""
            Aktenvorblatt
            Aktenzeichen: 51.2-0815/26
            Name: Mia Nord
            Geburtsdatum: 12.05.2016
            Anschrift: Nordstraße 14, 44135 Dortmund
            """);

        var draft = CoverSheetParser.Parse(document, new DateOnly(2026, 3, 1));

        Assert.Equal("51.2-0815/26", draft.FileNumber);
        var child = Assert.Single(draft.Persons, p => p.IsChild);
        Assert.Equal("Mia Nord", child.DisplayName);
        Assert.Equal(new DateOnly(2016, 5, 12), child.BirthDate);
        var address = draft.FindAddress(child.AddressKey)!.Address;
        // The single address line is split at the comma into street and house number, then postal
        // code and city.
        Assert.Equal(("Nordstraße", "14", "44135", "Dortmund"), (address.Street, address.HouseNumber, address.PostalCode, address.City));
    }

    [Fact]
    public void A_header_row_of_name_fields_lists_one_person_per_following_row_of_its_table()
    {
        // The first row holds the field names. Each following row is one person, and the given
        // name and family name are joined into the display name.
        var table = new CaseImportTable([["Rufname", "Familienname", "Geburtsdatum"], ["Mia", "Nord", "12.05.2016"], ["Leon", "Nord", "01.02.2018"]]);
        // This two-column row is read as a label and its value, giving the file number.
        var caseTable = new CaseImportTable([["Aktenzeichen", "AZ 4711"]]);

        var draft = CoverSheetParser.Parse(new CaseImportDocument([CaseImportBlock.FromTable(table), CaseImportBlock.FromTable(caseTable)]), new DateOnly(2026, 3, 1));

        Assert.Contains(draft.Persons, p => p.DisplayName == "Mia Nord" && p.BirthDate == new DateOnly(2016, 5, 12));
        Assert.Contains(draft.Persons, p => p.DisplayName == "Leon Nord");
        // The header row itself does not produce a person, so exactly two persons remain.
        Assert.Equal(2, draft.Persons.Count);
        Assert.Equal("AZ 4711", draft.FileNumber);
    }

    [Fact]
    public void A_team_line_takes_the_role_of_its_most_specific_term_and_a_short_term_only_as_a_whole_word()
    {
        // The compound term decides the role here, even where a shorter term also occurs inside
        // the same text.
        Assert.Equal(ParticipantRole.Daycare, CaseImportRoles.Match("Tagespflegeperson: Frau Klein")!.Role);
        Assert.Equal(ParticipantRole.FosterCarer, CaseImportRoles.Match("Pflegemama")!.Role);
        // "Thomas" holds the letters of "Oma".
        Assert.Equal(ParticipantRole.Father, CaseImportRoles.Match("Vater: Thomas Berg")!.Role);
    }
}
