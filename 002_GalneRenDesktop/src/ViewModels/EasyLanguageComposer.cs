using System.Globalization;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Ai;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// The easy-language sheet of a case: its open goals and open agreements in short sentences,
/// optionally rewritten by the local text generator, and the printable one-pager.
/// </summary>
public static class EasyLanguageComposer
{
    /// <summary>The plain version: open goals by their title, open agreements with who and until when.</summary>
    public static EasyLanguageSheet Compose(EasyLanguageInput input)
    {
        var goals = OpenGoals(input).Select(g => Sentence(g.Title)).ToList();
        var agreements = OpenAgreements(input)
            .Select(a => new EasyLanguageItem(Sentence(a.Description), a.ResponsibleParty ?? "", a.DueDate))
            .ToList();
        return new EasyLanguageSheet(goals, agreements, false);
    }

    /// <summary>
    /// Each goal and agreement rewritten in easy language by the generator. Without a generator,
    /// or when it fails, the plain version comes back with <c>AiAssisted</c> false.
    /// </summary>
    public static async Task<EasyLanguageSheet> ComposeAsync(EasyLanguageInput input, ILocalTextGenerator? ai,
        CancellationToken ct = default)
    {
        var plain = Compose(input);
        if (ai is null || !ai.IsAvailable) return plain;
        var instructions = Instructions(LocalTextGenerator.LanguageName(CultureInfo.CurrentUICulture));
        try
        {
            var goals = new List<string>();
            foreach (var goal in plain.Goals)
                goals.Add(await RewriteAsync(ai, instructions, goal, ct));
            var agreements = new List<EasyLanguageItem>();
            foreach (var item in plain.Agreements)
                agreements.Add(item with { Text = await RewriteAsync(ai, instructions, item.Text, ct) });
            return new EasyLanguageSheet(goals, agreements, true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return plain;
        }
    }

    /// <summary>The one-pager for the family: goals, agreements, the next meeting and who wrote it.</summary>
    public static DocumentModel ToDocument(EasyLanguageInput input, EasyLanguageSheet sheet)
    {
        var document = new DocumentModel
        {
            DocumentTypeId = DocumentTypeCatalog.FamilySummary,
            Title = Localizer.T("EL_PageTitle"),
            Date = input.Date,
            Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
            Branding = input.Branding,
        };
        var goals = new DocumentSection(Localizer.T("EL_GoalsSection"));
        if (sheet.Goals.Count > 0) goals.Blocks.Add(new BulletListBlock(sheet.Goals));
        document.Sections.Add(goals);
        var agreements = new DocumentSection(Localizer.T("EL_AgreementsSection"));
        foreach (var item in sheet.Agreements)
        {
            var who = new List<string>();
            if (!string.IsNullOrWhiteSpace(item.Responsible)) who.Add(item.Responsible);
            if (item.DueDate is { } due) who.Add(due.ToString("D", CultureInfo.CurrentCulture));
            if (who.Count > 0) agreements.Blocks.Add(new ParagraphBlock(string.Join(" · ", who), Emphasis: true));
            agreements.Blocks.Add(new ParagraphBlock(item.Text));
        }
        document.Sections.Add(agreements);
        var closing = new DocumentSection("");
        if (input.NextMeeting is { } next)
            closing.Blocks.Add(new ParagraphBlock(next.ToString("D", CultureInfo.CurrentCulture), Emphasis: true));
        if (!string.IsNullOrWhiteSpace(input.ProfessionalName))
            closing.Blocks.Add(new ParagraphBlock(input.ProfessionalName));
        if (closing.Blocks.Count > 0) document.Sections.Add(closing);
        return document;
    }

    private static IEnumerable<Goal> OpenGoals(EasyLanguageInput input) =>
        input.Goals.Where(g => g.Status is GoalStatus.Planned or GoalStatus.Active or GoalStatus.Paused)
            .OrderBy(g => g.SortOrder);

    private static IEnumerable<Agreement> OpenAgreements(EasyLanguageInput input) =>
        input.Agreements.Where(a => a.Status is AgreementStatus.Open or AgreementStatus.InProgress)
            .OrderBy(a => a.DueDate ?? DateOnly.MaxValue);

    /// <summary>Trimmed, first letter upper case, ending with a full stop.</summary>
    private static string Sentence(string text)
    {
        var s = text.Trim();
        if (s.Length == 0) return s;
        s = char.ToUpper(s[0], CultureInfo.CurrentCulture) + s[1..];
        return s.EndsWith('.') || s.EndsWith('!') || s.EndsWith('?') ? s : s + ".";
    }

    private static async Task<string> RewriteAsync(ILocalTextGenerator ai, string instructions, string text, CancellationToken ct)
    {
        var answer = await ai.GenerateAsync(instructions, text, 200, ct).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(answer) ? text : answer.Trim();
    }

    private static string Instructions(string language) =>
        "Rewrite the following sentence for a family in easy-to-read " + language + ": short sentences, "
        + "common words, no technical terms, no abbreviations, address the family directly. "
        + "Keep every fact, add nothing. Answer with the rewritten text only.";
}
