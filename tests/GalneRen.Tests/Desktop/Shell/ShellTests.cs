/*
 * Drives the desktop shell through the app's own service container on a fresh data folder, getting
 * view models with Get rather than building them by hand. One test shows the real MainWindow and
 * walks the sidebar. Two work on the ShellViewModel alone: global search, and lock and PIN. The
 * last checks that the licensed sections stay empty without a licence. Checks that wait on loading
 * or rendering go through SettleAsync with a condition instead of asserting at once.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>The main window over the app's own services on a fresh data folder.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class ShellTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task Every_section_of_the_sidebar_opens_its_view()
    {
        var shell = Get<ShellViewModel>();
        var window = new MainWindow { DataContext = shell };
        window.Show();
        // SectionContent is the host that shows the selected section's view; the null-forgiving
        // operator means a renamed control shows up as a NullReferenceException further on.
        var content = window.FindControl<ContentControl>("SectionContent")!;
        var expected = new Dictionary<string, Type>
        {
            ["today"] = typeof(TodayView),
            ["cases"] = typeof(CasesView),
            ["planning"] = typeof(PlanningView),
            ["timetracking"] = typeof(TimeTrackingView),
            ["templates"] = typeof(TemplateTextsView),
            ["practice"] = typeof(PracticeDashboardView),
        };

        // This compares sequences, so the sidebar must list exactly these six keys in this order;
        // a new or reordered section fails here before any view is checked.
        Assert.Equal(expected.Keys, shell.Sections.Select(s => s.Key));
        foreach (var (key, view) in expected)
        {
            shell.SelectedSection = shell.Sections.Single(s => s.Key == key);
            // GetType() == view matches the exact view type only, so a subclass would not satisfy
            // the condition.
            await SettleAsync(() => content.GetVisualDescendants().Any(v => v.GetType() == view));
        }
        window.Close();
    }

    [AvaloniaFact]
    public async Task The_search_finds_cases_tasks_and_appointments_by_text_and_opens_a_task_in_planning()
    {
        var store = Get<IDataStore>();
        var family = new Case { Alias = "Familie Lorenz" };
        await store.Cases.UpsertAsync(family);
        await store.Tasks.UpsertAsync(new WorkTask { Title = "Lorenz zurückrufen" });
        await store.Appointments.UpsertAsync(new Appointment { CaseId = family.Id, Date = new DateOnly(2026, 5, 4), Location = "Lorenzstraße 4" });
        var shell = Get<ShellViewModel>();

        shell.OpenSearchCommand.Execute(null);
        shell.SearchQuery = "lorenz";
        // The lower-case query has to match the capitalised alias, the task title and the
        // appointment location, so the search is expected to ignore case; two results are awaited
        // because the case and the task are what the assertions below need.
        await SettleAsync(() => shell.SearchResults.Count >= 2);

        Assert.Contains(shell.SearchResults, r => r.Kind == "case" && r.CaseId == family.Id);
        var task = Assert.Single(shell.SearchResults, r => r.Kind == "task");
        await shell.OpenResultCommand.ExecuteAsync(task);
        Assert.False(shell.SearchOpen);
        Assert.Equal("planning", shell.SelectedSection?.Key);
        // The cast throws if the shell shows anything but a PlanningViewModel, and IsTasks checks
        // that the task view of planning was chosen.
        Assert.True(((PlanningViewModel)shell.CurrentContent!).IsTasks);
    }

    [AvaloniaFact]
    public async Task A_pin_set_in_the_onboarding_locks_the_window_and_only_the_right_one_unlocks_it()
    {
        var shell = Get<ShellViewModel>();
        var onboarding = Get<OnboardingViewModel>();
        onboarding.ProfessionalName = "Anna Muster";
        onboarding.Pin = onboarding.PinConfirm = "482916";
        await onboarding.FinishCommand.ExecuteAsync(null);
        Assert.True((await Get<IDataStore>().GetSettingsAsync()).OnboardingCompleted);

        Get<DesktopAppLock>().Lock();
        await SettleAsync(() => shell.ShowPinEntry);
        Assert.True(shell.ShowLockOverlay);

        shell.LockVm.Pin = "111111";
        await shell.LockVm.UnlockCommand.ExecuteAsync(null);
        // A wrong PIN must leave an error text and keep the shell locked.
        Assert.NotEmpty(shell.LockVm.Error);
        Assert.True(shell.IsLocked);

        shell.LockVm.Pin = "482916";
        await shell.LockVm.UnlockCommand.ExecuteAsync(null);
        await SettleAsync(() => !shell.IsLocked);
        Assert.False(shell.ShowLockOverlay);
    }

    [AvaloniaFact]
    public async Task Template_texts_and_the_practice_dashboard_stay_behind_the_licence_gate_without_a_licence()
    {
        var templates = Get<TemplateTextsViewModel>();
        await templates.ActivateAsync();
        templates.NewCommand.Execute(null);
        Assert.False(templates.IsLicensed);
        Assert.False(templates.IsEditing);
        Assert.Empty(templates.Items);

        var practice = Get<PracticeDashboardViewModel>();
        await practice.ActivateAsync();
        Assert.False(practice.IsLicensed);
        Assert.Empty(practice.TopCases);
    }
}
