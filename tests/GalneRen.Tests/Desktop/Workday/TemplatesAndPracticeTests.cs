/*
 * Exercises the code behind two licensed features directly over the app's store. Template texts
 * are seeded with activity phrases, then searched by text and by the localized category label,
 * checked for title conflicts, edited and deleted. The dashboard test stores time entries in this
 * month and the previous one and checks the figures PracticeDashboardViewModel derives from them.
 */
using Avalonia.Headless.XUnit;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Tests.Desktop.Workday;

/// <summary>
/// Template texts and the practice dashboard are licensed features (their gate is held in
/// ShellTests): here the code behind the gate, over the app's store.
/// </summary>
[Collection(AppServicesCollection.Name)]
public sealed class TemplatesAndPracticeTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task Template_texts_are_stored_found_by_text_or_category_kept_unique_by_title_and_deleted()
    {
        var store = Get<IDataStore>();
        // The search below expects one match even though the team text also contains the word, so
        // with this empty context the team text, whose TeamId is fresh, must not count.
        var context = TemplateTextUserContext.Empty;
        await ActivityPhraseSeeder.EnsureSeededAsync(store.TemplateTexts, null, DateTimeOffset.UtcNow);
        var visit = new TemplateText { Title = "Hausbesuch", Text = "Heute fand ein Hausbesuch statt.", Category = TemplateTextCategory.Spfh, Scope = TemplateScope.Personal };
        await store.TemplateTexts.UpsertAsync(visit);
        await store.TemplateTexts.UpsertAsync(new TemplateText { Title = "Teamtext", Text = "Hausbesuch im Team", Scope = TemplateScope.Team, TeamId = Guid.NewGuid() });
        // Maps a category to its shown label by its numeric value, and the search gets the same
        // mapping, so searching by a label can find its category.
        static string Label(TemplateTextCategory c) => Strings.Get("TmplCat_" + (int)c, Localizer.Instance.LanguageIndex);

        var all = await store.GetTemplateTextsAsync();
        Assert.Contains(all, t => t.Category == TemplateTextCategory.ActivityReport);
        Assert.Equal(visit.Id, Assert.Single(TemplateTextService.Search(all, context, "hausbesuch", Label)).Id);
        Assert.Contains(TemplateTextService.Search(all, context, Label(TemplateTextCategory.Spfh), Label), t => t.Id == visit.Id);
        // Title conflicts ignore surrounding blanks and case; excluding the text's own id means
        // keeping a text's own title is no conflict.
        Assert.Equal(visit.Id, TemplateTitles.FindConflict(all, context, "  HAUSBESUCH ", excludeId: null)?.Id);
        Assert.Null(TemplateTitles.FindConflict(all, context, "Hausbesuch", visit.Id));

        visit.Text = "Gespräch mit der Mutter.";
        await store.TemplateTexts.UpsertAsync(visit);
        Assert.Single(TemplateTextService.Search(await store.GetTemplateTextsAsync(), context, "mutter", Label));
        await store.TemplateTexts.DeleteAsync(visit.Id);
        Assert.Empty(TemplateTextService.Search(await store.GetTemplateTextsAsync(), context, "mutter", Label));
    }

    [AvaloniaFact]
    public async Task The_dashboard_figures_add_up_the_months_stored_time_by_kind_and_case()
    {
        var store = Get<IDataStore>();
        var today = Get<IClock>().Today;
        var nord = new Case { Alias = "Familie Nord" };
        var ost = new Case { Alias = "Familie Ost" };
        await store.Cases.UpsertAsync(nord);
        await store.Cases.UpsertAsync(ost);
        async Task Entry(Case c, WorkTimeKind kind, int minutes, DateOnly date) =>
            await store.WorkTimeEntries.UpsertAsync(new WorkTimeEntry { CaseId = c.Id, Kind = kind, Minutes = minutes, Date = date });
        await Entry(nord, WorkTimeKind.DirectContact, 90, today);
        await Entry(nord, WorkTimeKind.Documentation, 30, today);
        await Entry(ost, WorkTimeKind.DirectContact, 60, today);
        await Entry(ost, WorkTimeKind.DirectContact, 60, new DateOnly(today.Year, today.Month, 1).AddMonths(-1));

        var practice = Get<PracticeDashboardViewModel>();
        await practice.RefreshAsync();

        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // This month holds 90+30+60 = 180 min = 3 h in total, with 90+60 = 150 min = 2.5 h direct
        // and 30 min = 0.5 h documentation, plus two direct contacts; decimals follow the current
        // culture.
        Assert.Equal(("3", 2.5.ToString(culture), 0.5.ToString(culture), "2"),
            (practice.TotalHours, practice.DirectHours, practice.DocumentationHours, practice.Contacts));
        // Last month holds 60 min = 1 h, so 3 h against 1 h is a rise of (3−1)/1 = +200 percent.
        Assert.Equal(string.Format(Localizer.T("PD_ChangeFormat"), "+200"), practice.HoursChangeText);
        // Only this month counts per case: the first case has 120 min = 2 h and the second 60 min
        // = 1 h, with the larger listed first.
        Assert.Equal([("Familie Nord", "2 h"), ("Familie Ost", "1 h")], practice.TopCases.Select(c => (c.Alias, c.HoursText)));
    }
}
