/*
 * Drives the case detail's editor commands end to end on a temporary SQLite store. Each test opens
 * an editor window through a detail or list command, fills that editor's view model, saves it, and
 * then checks the refreshed detail, list or stored records. InDialogAsync links these steps: it
 * catches the first window that opens, hands that window's DataContext to the test, and awaits the
 * opening command only after the editor has saved. Setup clears the shared service provider, so
 * the view models work only with the store and paths handed to them. The last test instead builds
 * the full desktop services, to check the contact card without a licence.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using GalneRen.App.Services;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Billing;
using GalneRen.Core.Services.Casework;
using GalneRen.Core.Services.Export;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using GalneRen.Infrastructure.Persistence;
using GalneRen.Tests.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using static GalneRen.Tests.Desktop.AppServicesTest;

namespace GalneRen.Tests.Desktop.Cases;

/// <summary>
/// The records of one case as the case detail opens their editor windows: the case itself, its
/// persons and households, measures, goals and reviews, and the family map and report built from them.
/// </summary>
[Collection(AppServicesCollection.Name)]
public sealed class CaseRecordsTests : IAsyncLifetime
{
    /// <summary>
    /// Temporary folder holding the database, the layout file and the attachments. xUnit creates a
    /// new instance for each test, so each test gets a folder of its own, and that folder is
    /// disposed after the test.
    /// </summary>
    private readonly TempStore _files = new();
    /// <summary>
    /// Assigned in InitializeAsync, which xUnit runs before every test, so the null-forgiving
    /// initialiser is never read.
    /// </summary>
    private SqliteDataStore _store = null!;
    private DesktopBlobPaths _paths = null!;
    private Case _case = null!;

    /// <summary>
    /// Opens a fresh store and saves the one case that every test in this class works on.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Clears the static provider so that no services left over from another test in the
        // collection are reached; the view models below receive their store and paths directly.
        GalneRen.Desktop.App.Services = null;
        // Keeps the layout state's file inside the temporary folder, so disposing the folder
        // removes it too.
        DesktopLayoutState.PathOverride = Path.Combine(_files.Root, "layout.json");
        _store = await _files.OpenAsync();
        _paths = new DesktopBlobPaths(_files.Root);
        // The editor test later expects to read this file number back when the case editor opens.
        _case = new Case { Alias = "Familie Berg", FileNumber = "AZ-17" };
        await _store.Cases.UpsertAsync(_case);
    }

    public async Task DisposeAsync() => await _files.DisposeAsync();

    /// <summary>
    /// Builds a new detail view model for the test case, with blob and attachment storage rooted in
    /// the temporary folder. Callers must await ActivateAsync before they read its lists.
    /// </summary>
    private CaseDetailViewModel Detail() => new(_store, _paths, new DesktopDocumentBlobStore(_paths, _files.Attachments),
        _files.Attachments, new ContactActionService(), _case);

    /// <summary>Runs a command that opens an editor window, fills that editor and waits for the window to close.</summary>
    private static async Task InDialogAsync<TEditor>(Func<Task> open, Func<TEditor, Task> fill)
    {
        // Set by the class handler below; it stays null until a window opens.
        Window? shown = null;
        // The ??= keeps only the first window that opens while the handler is registered. A nested
        // editor opened from inside fill therefore does not replace the outer one. Disposing the
        // subscription removes the handler.
        using (Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => shown ??= window))
        {
            // Started but not awaited yet: the command completes only after its editor window has
            // closed, so awaiting it here would block before fill could run.
            var running = open();
            // Pumps UI jobs until the window has opened; SettleAsync fails after about three
            // seconds.
            await SettleAsync(() => shown is not null);
            // The editor's view model is the window's DataContext. The cast throws if the window
            // that opened holds a different editor type.
            await fill((TEditor)shown!.DataContext!);
            // Awaited after fill, so the command's remaining work and any exception it raised are
            // done before the test reads state.
            await running;
        }
    }

    [AvaloniaFact]
    public async Task The_case_edited_from_its_detail_is_renamed_in_the_list_and_leaves_it_once_archived()
    {
        // A remembered last-opened case makes activation select it and load its detail.
        var cases = new CasesViewModel(_store, _paths, new DesktopDocumentBlobStore(_paths, _files.Attachments),
            _files.Attachments, new ContactActionService(), new LastOpenedCase { CaseId = _case.Id });
        await cases.ActivateAsync();
        var detail = cases.Detail!;

        await InDialogAsync<CaseEditorViewModel>(() => detail.EditCurrentCaseCommand.ExecuteAsync(null), async editor =>
        {
            Assert.Equal("AZ-17", editor.FileNumber);
            editor.Alias = "Familie Kranz";
            await editor.SaveCommand.ExecuteAsync(null);
        });
        // The list reloads after the save without the test awaiting it, so the test polls for the
        // new title instead of asserting at once.
        await SettleAsync(() => cases.Cases.Single().Title == "Familie Kranz");
        Assert.Equal("Familie Kranz", detail.Title);

        await InDialogAsync<CaseEditorViewModel>(() => detail.EditCurrentCaseCommand.ExecuteAsync(null), async editor =>
        {
            // The status combo's index is the CaseStatus value itself, so casting the enum selects
            // Archived.
            editor.StatusIndex = (int)CaseStatus.Archived;
            await editor.SaveCommand.ExecuteAsync(null);
        });
        // An archived case drops out of the list, and the detail selection is cleared with it.
        await SettleAsync(() => cases.Cases.Count == 0 && cases.Detail is null);
        Assert.Equal(CaseStatus.Archived, (await _store.Cases.GetAsync(_case.Id))!.Status);
    }

    [AvaloniaFact]
    public async Task A_person_created_with_a_new_household_is_listed_under_it_and_stays_there_when_edited()
    {
        var detail = Detail();
        await detail.ActivateAsync();

        await InDialogAsync<PersonEditorViewModel>(() => detail.NewPersonCommand.ExecuteAsync(null), async person =>
        {
            person.GivenName = "Anna";
            person.FamilyName = "Berg";
            // IndexOfRole turns the role into the role combo's index, so the test does not depend
            // on the order of the roles.
            person.RoleIndex = PersonEditorViewModel.IndexOfRole(ParticipantRole.Mother);
            // Adds an empty phone row, which is filled on the next line.
            person.AddPhoneCommand.Execute(null);
            person.Phones[0].Number = "0170 1234567";
            // The household editor opens from inside the person editor. The outer handler has
            // already captured the person window, so only this nested call picks up the household
            // window.
            await InDialogAsync<HouseholdEditorViewModel>(() => person.NewHouseholdCommand.ExecuteAsync(null), async household =>
            {
                household.DisplayName = "Haushalt Berg";
                household.Street = "Lindenweg";
                household.HouseNumber = "3";
                household.PostalCode = "12345";
                household.City = "Musterstadt";
                await household.SaveCommand.ExecuteAsync(null);
            });
            // Saving the nested household leaves it selected in the person editor.
            Assert.True(person.HasHousehold);
            await person.SaveCommand.ExecuteAsync(null);
        });

        // With one person and one household, the detail shows exactly one group, headed by the
        // household's name.
        var group = Assert.Single(detail.PersonGroups);
        Assert.Equal("Haushalt Berg", group.Header);
        var card = Assert.Single(group.People);
        Assert.Equal("Anna Berg", card.Name);
        Assert.Equal("0170 1234567", Assert.Single(card.Phones).Number);
        Assert.Contains("Lindenweg 3", card.Address);

        await InDialogAsync<PersonEditorViewModel>(() => detail.EditPersonCommand.ExecuteAsync(card), async person =>
        {
            // Reopening the person selects the same household again, which sits at index 1 of the
            // editor's household list.
            Assert.Equal(1, person.HouseholdIndex);
            person.GivenName = "Anne";
            await person.SaveCommand.ExecuteAsync(null);
        });
        // The group is looked up by the household's id, which shows that the renamed person is
        // still filed under the same household.
        Assert.Equal("Anne Berg", Assert.Single(Assert.Single(detail.PersonGroups, g => g.HouseholdId == group.HouseholdId).People).Name);
    }

    [AvaloniaFact]
    public async Task A_person_without_a_household_keeps_the_own_address_typed_in()
    {
        var detail = Detail();
        await detail.ActivateAsync();

        await InDialogAsync<PersonEditorViewModel>(() => detail.NewPersonCommand.ExecuteAsync(null), async person =>
        {
            // A new person without a household shows the fields for an address of their own.
            Assert.True(person.ShowOwnAddress);
            person.FamilyName = "Kranz";
            person.Street = "Birkenweg";
            person.HouseNumber = "9";
            person.PostalCode = "54321";
            person.City = "Neustadt";
            await person.SaveCommand.ExecuteAsync(null);
        });

        var card = Assert.Single(Assert.Single(detail.PersonGroups).People);
        // The card joins the four fields as street and number, then a comma, then postal code and
        // city: "Birkenweg", "9", "54321", "Neustadt" become "Birkenweg 9, 54321 Neustadt".
        Assert.Equal("Birkenweg 9, 54321 Neustadt", card.Address);
        // The cover sheet resolves the same text from the stored person with an empty household
        // map, so the address must be held on the person record itself.
        Assert.Equal(card.Address, CaseCoverSheetComposer.ResolveAddress((await _store.Persons.GetAsync(card.Id))!, new Dictionary<Guid, Household>()));
        await InDialogAsync<PersonEditorViewModel>(() => detail.EditPersonCommand.ExecuteAsync(card), async person =>
        {
            // The reopened editor shows all four address fields exactly as they were typed.
            Assert.Equal(("Birkenweg", "9", "54321", "Neustadt"), (person.Street, person.HouseNumber, person.PostalCode, person.City));
            await person.SaveCommand.ExecuteAsync(null);
        });
    }

    [AvaloniaFact]
    public async Task The_family_map_draws_the_persons_and_their_relations_without_names_on_request_and_saves_a_pdf()
    {
        var home = new Household { CaseId = _case.Id, DisplayName = "Haushalt Berg" };
        await _store.Households.UpsertAsync(home);
        // The mother and the child share a household; the father is marked as not a household
        // member.
        await _store.Persons.UpsertAsync(new Person { CaseId = _case.Id, DisplayName = "Anna Berg", Role = ParticipantRole.Mother, HouseholdId = home.Id });
        await _store.Persons.UpsertAsync(new Person { CaseId = _case.Id, DisplayName = "Tom Berg", Role = ParticipantRole.Child, IsChild = true, HouseholdId = home.Id });
        await _store.Persons.UpsertAsync(new Person { CaseId = _case.Id, DisplayName = "Paul Kranz", Role = ParticipantRole.Father, IsHouseholdMember = false });
        var map = new FamilyMapViewModel(_store, _files.Clock, _case.Id);
        await map.LoadAsync();

        // Order() sorts the labels, so the assertion does not depend on the order of the nodes.
        Assert.Equal(new[] { "Anna Berg", "Paul Kranz", "Tom Berg" }, map.Map.Nodes.Select(n => n.Label).Order());
        // The father outside the household is expected to appear in a separated-partnership edge.
        Assert.Contains(map.Map.Edges, e => e.Kind == FamilyMapEdgeKind.SeparatedPartnership);
        // One child with two parents in the map gives two parent-child edges.
        Assert.Equal(2, map.Map.Edges.Count(e => e.Kind == FamilyMapEdgeKind.ParentChild));

        // Switching names off must leave no family name in any node label.
        map.ShowNames = false;
        Assert.DoesNotContain(map.Map.Nodes, n => n.Label.Contains("Berg") || n.Label.Contains("Kranz"));

        byte[]? saved = null;
        // The override receives the PDF bytes instead of opening a save dialog. Returning the name
        // as the saved path reports success. The finally block restores the real dialog for later
        // tests.
        DesktopSave.Override = (content, name, _) => { saved = content; return Task.FromResult<string?>(name); };
        try { await map.SavePdfCommand.ExecuteAsync(null); }
        finally { DesktopSave.Override = null; }
        // A PDF file begins with the ASCII bytes "%PDF".
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(saved!, 0, 4));
        Assert.NotEmpty(map.Status);
    }

    [AvaloniaFact]
    public async Task A_measure_saved_with_its_institutions_shows_on_the_case_and_takes_a_rate_agreement()
    {
        var detail = Detail();
        await detail.ActivateAsync();

        await InDialogAsync<MeasureEditorViewModel>(() => detail.NewMeasureCommand.ExecuteAsync(null), async measure =>
        {
            measure.Name = "SPFH";
            measure.StatusIndex = (int)MeasureStatus.Active;
            // The institutions are typed as free text. Saving creates a record for each name, and
            // the measure refers to that record by id.
            measure.CostBearer.Text = "Jugendamt Musterstadt";
            measure.ServiceProvider.Text = "Sonnenschein e.V.";
            await measure.SaveCommand.ExecuteAsync(null);
        });
        var card = Assert.Single(detail.ActiveMeasures);
        Assert.Contains("Jugendamt Musterstadt", card.CostBearer);
        Assert.Contains("Sonnenschein e.V.", card.ServiceProvider);
        var stored = (await _store.Measures.GetAsync(card.Id))!;
        var bearer = (await _store.Institutions.GetAsync(stored.CostBearerId!.Value))!;
        Assert.Contains(InstitutionType.CostBearer, bearer.Types);

        // A picked suggestion puts its name into the field, and saving under that name reuses the record.
        var editor = new MeasureEditorViewModel(_store, _case.Id, null, [], await _store.GetInstitutionsAsync());
        var window = new MeasureEditorWindow { DataContext = editor };
        // The window must be shown so that its AutoCompleteBox exists in the visual tree.
        window.Show();
        // The lowercase fragment "jugend" matches exactly one stored institution.
        var suggestion = Assert.Single(await editor.CostBearer.Populator("jugend", default));
        // Picking the suggestion in the box writes its name into the editor's text.
        window.GetVisualDescendants().OfType<AutoCompleteBox>().First().SelectedItem = suggestion;
        Assert.Equal("Jugendamt Musterstadt", editor.CostBearer.Text);
        editor.Name = "Erziehungsbeistand";
        await editor.SaveCommand.ExecuteAsync(null);
        // Two institutions: the cost bearer and the service provider from the first save. Saving
        // the second measure reused the cost bearer instead of adding a third.
        Assert.Equal(2, (await _store.GetInstitutionsAsync()).Count);

        // Rate agreement editor for the saved measure, given all activity type choices and the
        // billing basis taken from the stored settings.
        var rates = new RateAgreementEditorViewModel(_store, _case.Id, card.Id, null, [],
            (await ActivityTypeChoices.AllAsync(_store)).ToList(), true, true, ManagedBillingBasis.For(await _store.GetSettingsAsync()))
        {
            Name = "Jugendamt Musterstadt 2024",
        };
        // Adds one rate item, so the save stores the agreement together with exactly that item.
        rates.AddItemCommand.Execute(null);
        await rates.SaveCommand.ExecuteAsync(null);
        var agreement = Assert.Single(await _store.GetRateAgreementsForMeasureAsync(card.Id));
        Assert.Single(await _store.GetRateItemsForAgreementAsync(agreement.Id));
    }

    [AvaloniaFact]
    public async Task Goals_and_reviews_saved_in_their_editors_reopen_as_saved_and_make_up_the_development_report()
    {
        // Sets the test clock to the current time, the same base from which the review date two
        // weeks ahead is computed.
        _files.Clock.Now = DateTimeOffset.Now;
        var next = DateTimeOffset.Now.AddDays(14);
        var detail = Detail();
        await detail.ActivateAsync();

        // The review is saved first so that the goal editor can link to it.
        await InDialogAsync<HelpPlanReviewEditorViewModel>(() => detail.NewReviewCommand.ExecuteAsync(null), async review =>
        {
            review.Date = next;
            review.Summary = "Ziele besprochen";
            await review.SaveCommand.ExecuteAsync(null);
        });
        await InDialogAsync<GoalEditorViewModel>(() => detail.NewGoalCommand.ExecuteAsync(null), async goal =>
        {
            goal.Title = "Tagesstruktur";
            goal.Description = "Feste Zeiten";
            // Index 1 selects the one review saved above.
            goal.ReviewIndex = 1;
            goal.NewStepText = "Wecker stellen";
            // Turns NewStepText into a step of the goal.
            goal.AddStepCommand.Execute(null);
            await goal.SaveCommand.ExecuteAsync(null);
        });
        var row = Assert.Single(detail.Goals);
        // The goal row shows the title of the review it is linked to.
        Assert.Equal(Assert.Single(detail.Reviews).Title, row.Review);

        await InDialogAsync<GoalEditorViewModel>(() => detail.EditGoalCommand.ExecuteAsync(row), async goal =>
        {
            Assert.Equal("Tagesstruktur", goal.Title);
            Assert.Equal("Feste Zeiten", goal.Description);
            // Reopening the editor restores the review link, the description and the step, which
            // proves the full round trip.
            Assert.Equal(1, goal.ReviewIndex);
            Assert.Equal("Wecker stellen", Assert.Single(goal.Steps).Title);
            goal.StatusIndex = (int)GoalStatus.Achieved;
            await goal.SaveCommand.ExecuteAsync(null);
        });
        var saved = (await _store.Goals.GetAsync(row.Id))!;
        Assert.Equal(GoalStatus.Achieved, saved.Status);
        Assert.NotNull(saved.ReviewId);
        Assert.Equal("Feste Zeiten", saved.Description);

        // With AI turned off, the report is built only from the stored goals and reviews.
        var report = new DevelopmentReportViewModel(_store, _files.Clock, _case.Id, null, aiEntitled: false);
        await report.LoadAsync();
        // A successful generation sets CreatedDocumentationId; the body text of that
        // documentation's sections is read from it.
        Assert.True(await report.GenerateAsync());
        var text = string.Join("\n", (await _store.GetSectionsForDocumentationAsync(report.CreatedDocumentationId!.Value)).Select(s => s.Body));
        Assert.Contains("Tagesstruktur", text);
        // The review date appears in the report as a short date in the current culture.
        Assert.Contains(DateOnly.FromDateTime(next.Date).ToString("d", System.Globalization.CultureInfo.CurrentCulture), text);
    }

    [AvaloniaFact]
    public async Task Without_a_licence_the_own_contact_card_is_neither_loaded_nor_created()
    {
        // This test builds the full desktop services on an app-data folder of its own, because the
        // contact card is resolved from those services and not from the temporary store.
        var appData = Directory.CreateTempSubdirectory("card-").FullName;
        Environment.SetEnvironmentVariable(DesktopHost.AppDataEnvironmentVariable, appData);
        var services = DesktopHost.Build();
        GalneRen.Desktop.App.Services = services;
        try
        {
            await services.GetRequiredService<AppState>().EnsureInitializedAsync();
            var card = services.GetRequiredService<ContactCardViewModel>();
            await card.LoadAsync();
            // Asking for the own QR code without a licence must neither load nor store a contact
            // card, so the count below stays at zero.
            await card.ShowOwnQrCommand.ExecuteAsync(null);

            Assert.False(card.IsLicensed);
            Assert.False(card.HasDetails);
            Assert.Equal(0, await services.GetRequiredService<IDataStore>().StaffContactCards.CountAsync());
        }
        finally
        {
            // Clears the provider so later tests start without it. A failure to delete the folder
            // is ignored so that cleanup cannot fail the test.
            GalneRen.Desktop.App.Services = null;
            try { Directory.Delete(appData, true); } catch (IOException) { }
        }
    }
}
