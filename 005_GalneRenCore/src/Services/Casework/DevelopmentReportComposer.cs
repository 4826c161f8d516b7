/*
 * Builds a development report draft for one case and one reporting period from notes, goals,
 * progress entries, agreements, appointments, work time and reviews. Compose builds only from
 * these records. ComposeAsync first asks a local text generator for a course narrative and for
 * per-goal texts, then passes them to the same Build, which uses them in place of the extracted
 * excerpts. Build adds the sections in a fixed order: frame, setting, course, goals, unassigned
 * agreements, assessment hint, outlook, and an AI note when any text was generated. RelevantDocs,
 * RelevantGoals and ProgressInPeriod select the records on both paths, so generated and extracted
 * text rest on the same notes.
 */
using System.Globalization;
using System.Text;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Ai;

namespace GalneRen.Core.Services.Casework;

/// <summary>
/// Turns a bundle of case-related records into the sections of a development report.
/// </summary>
/// <remarks>
/// A development report describes the course, the goals and their achievement.
/// Two rules hold without any model:
/// <list type="bullet">
/// <item>no assessment, no recommendation, no closing judgement is invented – those
/// sections stay open for the social worker and the lead interview;</item>
/// <item>every factual statement refers to a dated note of the period
/// (<see cref="Excerpt"/>), so the draft stays traceable.</item>
/// </list>
/// When a local model is available the course narrative and the goal texts are
/// rewritten from the very same notes; nothing else is changed and
/// <see cref="DevelopmentReportDraft.AiAssisted"/> says so.
/// </remarks>
public static class DevelopmentReportComposer
{
    /// <summary>Maximum length of one extracted note section.</summary>
    private const int ExcerptChars = 260;

    /// <summary>How many course entries go into the hand-written excerpt.</summary>
    private const int MaxCourseLines = 40;

    /// <summary>
    /// Shared by every Excerpt call to split the joined section bodies into sentences.
    /// </summary>
    private static readonly RegexSentenceSegmenter Segmenter = new();

    /// <summary>Documents that are reports themselves and must not be quoted.</summary>
    private static readonly DocumentationType[] ExcludedTypes =
        [DocumentationType.ChildProtection, DocumentationType.DevelopmentReport];

    /// <summary>Hand-written draft without model; always available.</summary>
    public static DevelopmentReportDraft Compose(DevelopmentReportInput input)
    {
        // Null input is rejected inside Build.
        return Build(input, aiCourse: null, aiGoals: null, assisted: false);
    }

    /// <summary>
    /// Draft with a local model rewriting the course narrative and the goal texts.
    /// Falls back silently to the extracted notes when the model produces nothing.
    /// </summary>
    public static async Task<DevelopmentReportDraft> ComposeAsync(
        DevelopmentReportInput input, ILocalTextGenerator ai, CancellationToken ct = default)
    {
        // Checked here so a null input throws before any generation call is made.
        ArgumentNullException.ThrowIfNull(input);

        // Without a usable generator the result is exactly the plain draft, with AiAssisted false.
        if (ai is null || !ai.IsAvailable)
        {
            return Compose(input);
        }

        // The prompt language follows the UI culture, while dates in the report follow
        // CurrentCulture.
        var language = LocalTextGenerator.LanguageName(CultureInfo.CurrentUICulture);

        var docs = RelevantDocs(input);
        string? course = null;

        // With no relevant notes the model is not asked; course stays null and Build falls back to
        // the no-documentation text.
        if (docs.Count > 0)
        {
            course = await ai.GenerateAsync(CourseInstructions(language), CourseSource(docs),
                maxOutputTokens: 600, ct).ConfigureAwait(false);
        }

        var goalTexts = new Dictionary<Guid, string>();
        var goals = RelevantGoals(input);

        foreach (var goal in goals)
        {
            // GoalSource is empty when the goal has no progress in the period, even if it has a
            // description or agreements.
            var source = GoalSource(input, goal);

            if (source.Length == 0)
            {
                continue; // no evidence, no text at all
            }

            var text = await ai.GenerateAsync(GoalInstructions(language, goal.Title), source,
                maxOutputTokens: 300, ct).ConfigureAwait(false);

            // A blank answer leaves this goal out of the map, so Build shows its extracted
            // progress entries instead, goal by goal.
            if (!string.IsNullOrWhiteSpace(text))
            {
                goalTexts[goal.Id] = text.Trim();
            }
        }

        // One generated piece is enough; for example, no course text but one goal text still marks
        // the draft as assisted and adds the AI note section.
        var assisted = !string.IsNullOrWhiteSpace(course) || goalTexts.Count > 0;
        return Build(input, course, goalTexts, assisted);
    }

    /// <summary>Document title, used by the caller as documentation title.</summary>
    public static string Title(Case kase, DateOnly from, DateOnly to)
    {
        var culture = CultureInfo.CurrentCulture;
        // Dates use the short "d" pattern of the current culture, the same as inside the report.
        return CoreStrings.Format("DR_TitleFormat", kase.Alias, from.ToString("d", culture), to.ToString("d", culture));
    }

    /// <summary>
    /// On the plain path aiCourse and aiGoals are null and every text comes from the records.
    /// </summary>
    private static DevelopmentReportDraft Build(
        DevelopmentReportInput input, string? aiCourse,
        IReadOnlyDictionary<Guid, string>? aiGoals, bool assisted)
    {
        ArgumentNullException.ThrowIfNull(input);

        var culture = CultureInfo.CurrentCulture;
        var sections = new List<DraftSection>();
        var kase = input.Case;

        string Fdy(DateOnly d) => d.ToString("d", culture);

        // --- 1 Frame ----------------------------------------------------------
        var frame = new StringBuilder();
        frame.AppendLine(CoreStrings.Format("DR_PeriodFormat", Fdy(input.From), Fdy(input.To)));
        frame.AppendLine(CoreStrings.Format("DR_HelpSinceFormat", Fdy(kase.StartDate)));

        // The approval line appears only when both the start and the end of the approval period
        // are set.
        if (kase.ApprovalPeriodStart is { } approvalFrom && kase.ApprovalPeriodEnd is { } approvalTo)
        {
            frame.AppendLine(CoreStrings.Format("DR_ApprovalFormat", Fdy(approvalFrom), Fdy(approvalTo)));
        }

        if (!string.IsNullOrWhiteSpace(kase.ResponsibleAuthority))
        {
            frame.AppendLine(CoreStrings.Format("DR_AuthorityFormat", kase.ResponsibleAuthority.Trim()));
        }

        frame.AppendLine();
        // The blank line separates the occasion hint from the facts; TrimEnd drops trailing line
        // breaks.
        frame.Append(CoreStrings.Get("DR_OccasionHint"));
        sections.Add(new DraftSection(CoreStrings.Get("DR_Sec_Frame"), frame.ToString().TrimEnd()));

        // --- 2 Setting of the help -------------------------------------------
        sections.Add(new DraftSection(CoreStrings.Get("DR_Sec_Setting"), SettingText(input)));

        // --- 3 Course ---------------------------------------------------------
        var docs = RelevantDocs(input);
        var course = new StringBuilder();

        // Generated text replaces the whole excerpt list; the source line below is still built
        // from the notes.
        if (!string.IsNullOrWhiteSpace(aiCourse))
        {
            course.AppendLine(aiCourse.Trim());
        }
        else if (docs.Count > 0)
        {
            // Notes are in date order, so only the earliest 40 are listed, yet the source line
            // names the dates of all of them.
            foreach (var d in docs.Take(MaxCourseLines))
            {
                var text = Excerpt(d);

                // A note whose excerpt comes out empty gets no bullet.
                if (text.Length == 0)
                {
                    continue;
                }

                course.AppendLine($"• {Fdy(d.Documentation.Date)}: {text}");
            }
        }

        // The course can still be empty with notes present when every excerpt was empty.
        if (course.Length == 0)
        {
            course.AppendLine(CoreStrings.Get("DR_NoDocumentation"));
        }

        if (docs.Count > 0)
        {
            course.AppendLine();
            course.Append(SourceLine(docs.Select(d => d.Documentation.Date)));
        }

        sections.Add(new DraftSection(CoreStrings.Get("DR_Sec_Course"), course.ToString().TrimEnd()));

        // --- 4 Goals and their achievement -----------------------------------
        var goals = RelevantGoals(input);
        var goalsSection = new StringBuilder();

        foreach (var goal in goals)
        {
            // Puts a blank line between goal blocks but none before the first.
            if (goalsSection.Length > 0)
            {
                goalsSection.AppendLine();
            }

            goalsSection.AppendLine($"{goal.Title.Trim()} ({GoalStatusLabel(goal.Status)})");

            // For example, five steps with two done give the values 2 and 5; goals without steps
            // get no steps line.
            if (input.StepsByGoal.TryGetValue(goal.Id, out var steps) && steps.Count > 0)
            {
                goalsSection.AppendLine(CoreStrings.Format("DR_StepsFormat", steps.Count(s => s.IsDone), steps.Count));
            }

            var progress = ProgressInPeriod(input, goal);

            // Generated text replaces only the progress bullets; agreements and the source line
            // below still come from the records.
            if (aiGoals is not null && aiGoals.TryGetValue(goal.Id, out var text))
            {
                goalsSection.AppendLine(text);
            }
            else
            {
                foreach (var p in progress)
                {
                    // The progress date is the local calendar date of its timestamp, the same
                    // conversion ProgressInPeriod filters on.
                    goalsSection.AppendLine($"• {Fdy(DateOnly.FromDateTime(p.At.LocalDateTime))}: {Shorten(p.Text)}");
                }

                if (progress.Count == 0)
                {
                    goalsSection.AppendLine(CoreStrings.Get("DR_NoGoalProgress"));
                }
            }

            foreach (var agreement in input.Agreements.Where(a => a.GoalId == goal.Id).ToList())
            {
                goalsSection.AppendLine(
                    $"→ {Shorten(agreement.Description)} ({AgreementStatusLabel(agreement.Status)})");
            }

            // The source line lists only progress dates, so it is left out when the goal had no
            // progress in the period.
            if (progress.Count > 0)
            {
                goalsSection.AppendLine(SourceLine(progress.Select(p => DateOnly.FromDateTime(p.At.LocalDateTime))));
            }
        }

        // Empty only when no goal was selected.
        if (goalsSection.Length == 0)
        {
            goalsSection.Append(CoreStrings.Get("DR_NoGoals"));
        }

        sections.Add(new DraftSection(CoreStrings.Get("DR_Sec_Goals"), goalsSection.ToString().TrimEnd()));

        // --- agreements not tied to a reported goal --------------------------
        var openAgreements = input.Agreements
            .Where(a => !a.GoalId.HasValue || goals.All(g => g.Id != a.GoalId))
            .ToList();

        // Collects agreements without a goal as well as those tied to goals that RelevantGoals did
        // not select.
        if (openAgreements.Count > 0)
        {
            var text = new StringBuilder();

            foreach (var a in openAgreements)
            {
                // Due date and responsible party are each optional and are left out when missing.
                var until = a.DueDate is { } d ? ", " + CoreStrings.Get("Draft_Until") + " " + Fdy(d) : string.Empty;
                var party = string.IsNullOrWhiteSpace(a.ResponsibleParty) ? string.Empty : $" – {a.ResponsibleParty.Trim()}";
                text.AppendLine($"• {Shorten(a.Description)}{party} ({AgreementStatusLabel(a.Status)}{until})");
            }

            sections.Add(new DraftSection(CoreStrings.Get("Draft_Agreements"), text.ToString().TrimEnd()));
        }

        // --- 5 Assessment – reserved, never generated ------------------------
        sections.Add(new DraftSection(
            CoreStrings.Get("DR_Sec_Assessment"),
            CoreStrings.Get("DR_AssessmentHint")));

        // --- 6 Outlook --------------------------------------------------------
        var outlook = new StringBuilder();
        // Counts across all agreements of the input, whether tied to a goal or not.
        var open = input.Agreements.Count(a => a.Status is AgreementStatus.Open or AgreementStatus.InProgress);

        if (open > 0)
        {
            outlook.AppendLine(CoreStrings.Format("DR_OpenAgreementsFormat", open));
        }

        // Takes the earliest planned review dated on or after the period end.
        var due = input.Reviews
            .Where(r => r.Status == HelpPlanReviewStatus.Planned && r.Date >= input.To)
            .OrderBy(r => r.Date)
            .FirstOrDefault();

        // Otherwise falls back to the next review date recorded on the most recent held review,
        // which may also be null.
        var next = due?.Date
            ?? input.Reviews.Where(r => r.Status == HelpPlanReviewStatus.Held).OrderByDescending(r => r.Date)
                .FirstOrDefault()?.NextReviewDate;

        if (next is { } nextDate)
        {
            outlook.AppendLine(CoreStrings.Format("DR_NextReviewFormat", Fdy(nextDate)));
        }

        // The recommendation hint is always appended, so the outlook section is never empty.
        outlook.Append(CoreStrings.Get("DR_RecommendationHint"));
        sections.Add(new DraftSection(CoreStrings.Get("DR_Sec_Outlook"), outlook.ToString().TrimEnd()));

        if (assisted)
        {
            sections.Add(new DraftSection(CoreStrings.Get("DR_Sec_Note"), CoreStrings.Get("DR_AiNote")));
        }

        return new DevelopmentReportDraft(Title(kase, input.From, input.To), sections, assisted);
    }

    private static string SettingText(DevelopmentReportInput input)
    {
        var appointments = input.Appointments
            .Where(a => a.Date >= input.From && a.Date <= input.To)
            .ToList();

        // An appointment counts as held when it took place fully or partly, or when its outcome is
        // still open but it is running or has ended.
        var held = appointments.Count(a => a.Outcome is AppointmentOutcome.TookPlace or AppointmentOutcome.PartiallyTookPlace
                                              || (a.Outcome == AppointmentOutcome.Open && a.State is AppointmentState.Ended or AppointmentState.Running));
        var cancelled = appointments.Count(a => a.Outcome == AppointmentOutcome.CancelledByFamily);
        var cancelledByService = appointments.Count(a => a.Outcome == AppointmentOutcome.CancelledByService);
        var noShow = appointments.Count(a => a.Outcome == AppointmentOutcome.NoShow);

        // Work time entries are limited to the period with both bounds inclusive, the same as the
        // appointments.
        var summary = WorkTimeAggregator.Summarize(
            input.WorkTime.Where(w => w.Date >= input.From && w.Date <= input.To).ToList());

        var text = new StringBuilder();
        text.AppendLine(CoreStrings.Format("DR_ContactsFormat", held, cancelled, cancelledByService, noShow));

        // Minutes are shown as hours with at most one decimal, for example 90 minutes as "1.5" and
        // 120 as "2".
        if (summary.TotalMinutes > 0)
        {
            text.AppendLine(CoreStrings.Format("DR_HoursFormat",
                (summary.DirectContactMinutes / 60d).ToString("0.#", CultureInfo.CurrentCulture),
                (summary.TotalMinutes / 60d).ToString("0.#", CultureInfo.CurrentCulture)));
        }

        if (appointments.Count > 0)
        {
            // The share is held appointments over all appointments in the period, cancelled ones
            // and no-shows included; Math.Round rounds halves to even, so 1 of 8 (12.5) gives 12.
            var share = (int)Math.Round(100d * held / appointments.Count);
            text.Append(CoreStrings.Format("DR_AttendanceFormat", share));
        }

        return text.ToString().TrimEnd();
    }

    /// <summary>
    /// Keeps notes of this case dated within From to To inclusive, excluding the report types in
    /// ExcludedTypes, oldest first.
    /// </summary>
    private static List<DocumentationWithSections> RelevantDocs(DevelopmentReportInput input)
    {
        return input.Documentations
            .Where(d => d.Documentation.CaseId == input.Case.Id
                        && d.Documentation.Date >= input.From && d.Documentation.Date <= input.To
                        && !ExcludedTypes.Contains(d.Documentation.Type))
            .OrderBy(d => d.Documentation.Date)
            .ToList();
    }

    /// <summary>
    /// A goal qualifies when it started by the period end and is still planned, active or paused,
    /// was achieved on or after From, or has progress in the period; the order follows SortOrder.
    /// </summary>
    private static List<Goal> RelevantGoals(DevelopmentReportInput input)
    {
        return input.Goals
            .Where(g => g.StartDate <= input.To
                        && (g.Status is GoalStatus.Planned or GoalStatus.Active or GoalStatus.Paused
                            || (g.AchievedDate is { } a && a >= input.From)
                            || ProgressInPeriod(input, g).Count > 0))
            .OrderBy(g => g.SortOrder)
            .ToList();
    }

    private static List<GoalProgressEntry> ProgressInPeriod(DevelopmentReportInput input, Goal goal)
    {
        // A goal with no progress entries at all yields an empty list instead of failing.
        if (!input.ProgressByGoal.TryGetValue(goal.Id, out var entries))
        {
            return [];
        }

        // Keeps entries with non-blank text whose local date falls within the period, ordered by
        // timestamp.
        return entries
            .Where(e => !string.IsNullOrWhiteSpace(e.Text))
            .Where(e =>
            {
                var at = DateOnly.FromDateTime(e.At.LocalDateTime);
                return at >= input.From && at <= input.To;
            })
            .OrderBy(e => e.At)
            .ToList();
    }

    /// <summary>
    /// A short, verbatim excerpt of a documentation's content sections.
    /// </summary>
    /// <remarks>
    /// Used when no model is involved: the excerpt makes it visible which note a
    /// factual statement of the draft refers to, so the social worker can trace it
    /// back instead of trusting an invented paraphrase.
    /// </remarks>
    public static string Excerpt(DocumentationWithSections doc)
    {
        // Joins the non-blank section bodies in section order with single spaces.
        var body = string.Join(" ",
            doc.Sections.OrderBy(s => s.SortOrder).Select(s => s.Body)
                .Where(b => !string.IsNullOrWhiteSpace(b)));

        // first sentences only – the full text stays in the case documentation
        var sentences = Segmenter.Split(body)
            .Select(s => s.TrimStart('•', '-', '*', ' '))
            .Where(s => s.Length > 3)
            .Take(2);

        // At most two segments longer than three characters are kept after leading bullet marks
        // are stripped, then the result is limited by Shorten.
        return Shorten(string.Join(" ", sentences));
    }

    private static string Shorten(string text)
    {
        // Null becomes empty, and line breaks become spaces so the excerpt stays on one bullet
        // line.
        var value = (text ?? string.Empty).ReplaceLineEndings(" ").Trim();

        if (value.Length <= ExcerptChars)
        {
            return value;
        }

        // Searches backwards from index 260 for a space and cuts there if it lies past index 130;
        // for example, with the last such space at 250 the first 250 characters are kept, but with
        // only a space at 100 the text is cut hard at 260; then " …" is appended.
        var cut = value.LastIndexOf(' ', ExcerptChars);
        return (cut > ExcerptChars / 2 ? value[..cut] : value[..ExcerptChars]).TrimEnd(',', ';', ' ')
               + " …";
    }

    private static string SourceLine(IEnumerable<DateOnly> dates)
    {
        var culture = CultureInfo.CurrentCulture;
        // Duplicate dates are listed once, in ascending order.
        var list = dates.Distinct().OrderBy(d => d).Select(d => d.ToString("d", culture)).ToList();
        return CoreStrings.Format("DR_SourcesFormat", string.Join(", ", list));
    }

    /// <summary>
    /// Each note becomes one line starting with its date in brackets and followed by its headed
    /// sections, with line breaks flattened so every statement stays next to its date.
    /// </summary>
    private static string CourseSource(IReadOnlyList<DocumentationWithSections> docs)
    {
        var culture = CultureInfo.CurrentCulture;
        var text = new StringBuilder();

        foreach (var d in docs)
        {
            text.Append('[').Append(d.Documentation.Date.ToString("d", culture)).Append("] ");

            foreach (var section in d.Sections.OrderBy(s => s.SortOrder).Where(s => !string.IsNullOrWhiteSpace(s.Body)))
            {
                text.Append(section.Heading).Append(": ").Append(section.Body.ReplaceLineEndings(" ")).Append(' ');
            }

            text.AppendLine();
        }

        return text.ToString();
    }

    /// <summary>
    /// The model gets the goal description, the dated progress in the period and the goal's
    /// agreements.
    /// </summary>
    private static string GoalSource(DevelopmentReportInput input, Goal goal)
    {
        var culture = CultureInfo.CurrentCulture;
        var text = new StringBuilder();

        if (!string.IsNullOrWhiteSpace(goal.Description))
        {
            text.AppendLine(goal.Description.Trim());
        }

        foreach (var p in ProgressInPeriod(input, goal))
        {
            text.Append('[').Append(DateOnly.FromDateTime(p.At.LocalDateTime).ToString("d", culture)).Append("] ")
                .AppendLine(p.Text.ReplaceLineEndings(" "));
        }

        foreach (var a in input.Agreements.Where(a => a.GoalId == goal.Id))
        {
            text.Append("Agreement: ").AppendLine(a.Description.ReplaceLineEndings(" "));
        }

        // Without progress in the period everything is discarded, so ComposeAsync skips the goal
        // instead of letting the model write from the description alone.
        return ProgressInPeriod(input, goal).Count > 0
            ? text.ToString()
            : string.Empty;
    }

    /// <summary>
    /// The language name goes into the last sentence so the answer matches the UI language.
    /// </summary>
    private static string CourseInstructions(string language) =>
        "You are a qualified social worker writing the course section of a development report for the youth welfare office. "
        + "Summarise the dated case notes below in at most six factual sentences, in the third person, respectful and neutral. "
        + "Use only information contained in the notes. Do not invent facts, names, diagnoses or assessments. "
        + "Do not add headings, bullet points or a closing remark. Write the answer in " + language + ".";

    /// <summary>
    /// The goal title is embedded verbatim between quotation marks.
    /// </summary>
    private static string GoalInstructions(string language, string goalTitle) =>
        $"You are a qualified social worker writing a development report. Describe in at most three factual sentences "
        + $"how the goal \"{goalTitle}\" developed in the reporting period, based only on the dated notes below. "
        + "Do not invent facts, names or diagnoses. No headings, no bullet points. Write the answer in "
        + language + ".";

    /// <summary>
    /// The resource key is built from the enum name, for example "GoalStatus_Active";
    /// AgreementStatusLabel works the same way.
    /// </summary>
    private static string GoalStatusLabel(GoalStatus status) => CoreStrings.Get("GoalStatus_" + status);

    private static string AgreementStatusLabel(AgreementStatus status) => CoreStrings.Get("AgreementStatus_" + status);
}
