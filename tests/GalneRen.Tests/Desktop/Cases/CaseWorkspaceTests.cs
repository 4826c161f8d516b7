/*
 * Tests the cases list, the case editor and the case detail against a temporary SQLite store.
 * Cases are created or changed through SaveInEditorAsync, which checks that saving asks to close
 * the editor and then fetches the stored case by its trimmed alias. The test then activates the
 * list or detail view model and reads its bound collections and flags. Other records are seeded
 * straight into the store. Each test gets its own store, because xUnit creates a new instance of
 * the class for each test.
 */
using Avalonia.Headless.XUnit;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Infrastructure.Persistence;
using GalneRen.Tests.Infrastructure;

namespace GalneRen.Tests.Desktop.Cases;

/// <summary>The cases section over the real store: the list, the case editor and the case detail.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class CaseWorkspaceTests : IAsyncLifetime
{
    /// <summary>
    /// Temporary folder for the database, attachments and layout file; it is disposed after each
    /// test.
    /// </summary>
    private readonly TempStore _files = new();
    private SqliteDataStore _store = null!;
    private DesktopBlobPaths _paths = null!;

    public async Task InitializeAsync()
    {
        // The view models reach the app's services only where no store is handed in; none here.
        GalneRen.Desktop.App.Services = null;
        // Keeps the layout state's file inside the temporary folder.
        DesktopLayoutState.PathOverride = Path.Combine(_files.Root, "layout.json");
        _store = await _files.OpenAsync();
        _paths = new DesktopBlobPaths(_files.Root);
    }

    public async Task DisposeAsync() => await _files.DisposeAsync();

    /// <summary>
    /// A null lastOpened means no case is remembered, so activating the list selects none and opens
    /// no detail.
    /// </summary>
    private CasesViewModel Cases(Guid? lastOpened = null) => new(_store, _paths,
        new DesktopDocumentBlobStore(_paths, _files.Attachments), _files.Attachments, new ContactActionService(),
        new LastOpenedCase { CaseId = lastOpened });

    /// <summary>
    /// Runs the case editor as its window would: edit, save, then expect RequestClose. A null
    /// existing creates a new case.
    /// </summary>
    private async Task<Case> SaveInEditorAsync(Case? existing, Action<CaseEditorViewModel> edit)
    {
        var editor = new CaseEditorViewModel(_store, existing);
        var closed = false;
        // The editor raises RequestClose only on a save that goes through, so the flag shows the
        // save was accepted.
        editor.RequestClose += () => closed = true;
        edit(editor);
        await editor.SaveCommand.ExecuteAsync(null);
        Assert.True(closed);
        // Archived cases are included so that edits which archive can still be found. The alias is
        // trimmed because the editor stores it trimmed: " Familie Berg " is saved as "Familie
        // Berg". Single throws if two cases share an alias.
        return (await _store.GetCasesAsync(includeArchived: true)).Single(c => c.Alias == editor.Alias.Trim());
    }

    [AvaloniaFact]
    public async Task A_case_saved_in_the_editor_is_listed_found_edited_and_archived()
    {
        var saved = await SaveInEditorAsync(null, e => { e.Alias = " Familie Berg "; e.FileNumber = "AZ-17"; });
        await SaveInEditorAsync(null, e => e.Alias = "Familie Adler");
        var cases = Cases();
        await cases.ActivateAsync();
        // The list is sorted by title: the case saved second comes first.
        Assert.Equal(new[] { "Familie Adler", "Familie Berg" }, cases.Cases.Select(c => c.Title));

        // The search also matches the file number regardless of case: "az-17" finds "AZ-17".
        cases.SearchText = "az-17";
        Assert.Equal("Familie Berg", Assert.Single(cases.Cases).Title);
        cases.SearchText = "nobody";
        // IsEmpty turns true when the search matches nothing.
        Assert.True(cases.IsEmpty);
        // Clearing the search brings back the full list.
        cases.SearchText = "";

        await SaveInEditorAsync(saved, e => e.Alias = "Familie Berg-Kranz");
        // The list does not pick up the edit by itself; activating it again reloads it from the
        // store.
        await cases.ActivateAsync();
        Assert.Contains(cases.Cases, c => c.Title == "Familie Berg-Kranz");

        // Archiving through the status index removes the case from the list, leaving only the
        // other case.
        await SaveInEditorAsync(saved, e => e.StatusIndex = (int)CaseStatus.Archived);
        await cases.ActivateAsync();
        Assert.Equal("Familie Adler", Assert.Single(cases.Cases).Title);
    }

    [AvaloniaFact]
    public async Task The_editor_refuses_a_case_without_alias()
    {
        // An alias of only spaces counts as missing.
        var editor = new CaseEditorViewModel(_store, null) { Alias = "  " };
        await editor.SaveCommand.ExecuteAsync(null);
        // The refusal is reported through Error, and nothing is written to the store.
        Assert.NotEmpty(editor.Error);
        Assert.Empty(await _store.GetCasesAsync(includeArchived: true));
    }

    [AvaloniaFact]
    public async Task A_selected_case_opens_with_its_persons_measures_goals_notes_appointments_and_documents()
    {
        var kase = await SaveInEditorAsync(null, e => e.Alias = "Familie Berg");
        var household = new Household { CaseId = kase.Id, DisplayName = "Berg", FamilyName = "Berg" };
        await _store.Households.UpsertAsync(household);
        var mother = new Person { CaseId = kase.Id, HouseholdId = household.Id, DisplayName = "Anna Berg", Role = ParticipantRole.Mother };
        await _store.Persons.UpsertAsync(mother);
        await _store.PhoneContacts.UpsertAsync(new PhoneContact { PersonId = mother.Id, RawNumber = "0170 1234567", IsPrimary = true });
        // The child has no household, so it lands in the group whose HouseholdId is null.
        await _store.Persons.UpsertAsync(new Person { CaseId = kase.Id, DisplayName = "Tom", IsChild = true, Role = ParticipantRole.Child });
        await _store.Measures.UpsertAsync(new CaseMeasure { CaseId = kase.Id, Name = "SPFH", Status = MeasureStatus.Active, StartDate = new DateOnly(2024, 1, 1) });
        await _store.Goals.UpsertAsync(new Goal { CaseId = kase.Id, Title = "Tagesstruktur", StartDate = new DateOnly(2024, 1, 15), Status = GoalStatus.Active });
        await _store.Documentations.UpsertAsync(new Documentation { CaseId = kase.Id, Title = "Hausbesuch", Type = DocumentationType.Contact, Date = new DateOnly(2024, 2, 1) });
        await _store.Appointments.UpsertAsync(new Appointment { CaseId = kase.Id, Kind = AppointmentKind.HomeVisit, Date = new DateOnly(2024, 3, 10), PlannedStart = new TimeOnly(10, 0), PlannedEnd = new TimeOnly(11, 30), Location = "Zuhause" });

        // The case opened last is selected again and its detail loaded.
        var cases = Cases(lastOpened: kase.Id);
        await cases.ActivateAsync();
        var detail = cases.Detail!;
        var letter = Path.Combine(_files.Root, "Bescheid.pdf");
        // The file content begins with a PDF header.
        await File.WriteAllBytesAsync(letter, "%PDF-1.4 Bescheid"u8.ToArray());
        // Imports the file into the case file; the entry's display name is the file name without
        // its extension.
        await detail.ImportDocumentsAsync([letter]);

        Assert.Equal("Familie Berg", detail.Title);
        var group = detail.PersonGroups.First(g => g.HouseholdId == household.Id);
        var card = Assert.Single(group.People);
        Assert.Equal("Anna Berg", card.Name);
        Assert.Equal("0170 1234567", Assert.Single(card.Phones).Number);
        // People without a household are grouped under a null HouseholdId and keep their child
        // flag on the card.
        Assert.Contains(detail.PersonGroups, g => g.HouseholdId is null && g.People.Any(p => p.Name == "Tom" && p.IsChild));
        Assert.Equal("SPFH", Assert.Single(detail.ActiveMeasures).Name);
        Assert.Equal("Tagesstruktur", Assert.Single(detail.Goals).Title);
        Assert.Equal("Hausbesuch", Assert.Single(detail.Documentations).Title);
        // The appointment's When text contains its date written as day.month.year.
        Assert.Contains("10.03.2024", Assert.Single(detail.Appointments).When);
        Assert.Equal("Bescheid", Assert.Single(detail.CaseFile.Entries).DisplayName);
        // NoDocuments turns false once the case file holds an entry.
        Assert.False(detail.NoDocuments);
    }

    [AvaloniaFact]
    public async Task The_documentation_list_follows_the_search()
    {
        var kase = await SaveInEditorAsync(null, e => e.Alias = "Familie Berg");
        await _store.Documentations.UpsertAsync(new Documentation { CaseId = kase.Id, Title = "Hausbesuch", Type = DocumentationType.Contact, Date = new DateOnly(2024, 2, 1) });
        await _store.Documentations.UpsertAsync(new Documentation { CaseId = kase.Id, Title = "Telefonat Schule", Type = DocumentationType.Phone, Date = new DateOnly(2024, 2, 5) });
        var detail = new CaseDetailViewModel(_store, _paths, new DesktopDocumentBlobStore(_paths, _files.Attachments),
            _files.Attachments, new ContactActionService(), kase);
        await detail.ActivateAsync();
        // Documentations are listed newest first: the later phone call comes before the home
        // visit.
        Assert.Equal(new[] { "Telefonat Schule", "Hausbesuch" }, detail.Documentations.Select(d => d.Title));

        // The query matches titles regardless of case: "schule" finds "Telefonat Schule".
        detail.DocumentationQuery = "schule";
        Assert.Equal("Telefonat Schule", Assert.Single(detail.Documentations).Title);
        // NoDocumentation stays false while the filtered list still has an entry.
        Assert.False(detail.NoDocumentation);
    }
}
