using System.Globalization;
using System.Text;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Casework;

/// <summary>
/// Support for the intake assessment of a (possible) Kindeswohlgefährdung.
/// </summary>
public sealed record ChildProtectionInput
{
    /// <summary>The date of the assessment.</summary>
    public DateOnly Date { get; init; }

    /// <summary>The children the concern is about.</summary>
    public string? ChildrenConcerned { get; init; }

    /// <summary>The suspected situation, against the catalogue of indicators.</summary>
    public IReadOnlyCollection<ChildProtectionIndicator> Indicators { get; init; } = [];

    /// <summary>What was observed.</summary>
    public string? Observations { get; init; }

    /// <summary>The <c>insoweit erfahrene Fachkraft</c> consulted, if any.</summary>
    public string? ExpertName { get; init; }

    /// <summary>The date on which the expert was consulted.</summary>
    public DateOnly? ExpertConsultedOn { get; init; }

    /// <summary>The caseworker's conclusion.</summary>
    public ChildProtectionRating Rating { get; init; } = ChildProtectionRating.SupportNeeded;

    /// <summary>The substance of the conclusion in the caseworker's own words.</summary>
    public string? RatingReason { get; init; }

    /// <summary>Whether the parents, carers or guardians were met.</summary>
    public bool GuardiansInvolved { get; init; }

    /// <summary>Whether the child was heard.</summary>
    public bool ChildInvolved { get; init; }

    /// <summary>The reason an adult or the child was left out of the conversation.</summary>
    public string? InvolvementNote { get; init; }

    /// <summary>What has been arranged to keep the child safe.</summary>
    public string? ProtectionPlan { get; init; }

    /// <summary>The support and help the service provides.</summary>
    public string? SupportOffered { get; init; }

    /// <summary>Whether the youth office has been informed.</summary>
    public bool YouthOfficeInformed { get; init; }

    /// <summary>The date on which the youth office was informed.</summary>
    public DateOnly? YouthOfficeInformedOn { get; init; }

    /// <summary>The office or caseworker who was told.</summary>
    public string? YouthOfficeContact { get; init; }

    /// <summary>The agreed review, so the assessment is not a one-off snapshot.</summary>
    public DateOnly? ReviewDate { get; init; }

    /// <summary>Who wrote the assessment.</summary>
    public string? Author { get; init; }
}

public static class ChildProtectionAssessment
{
    /// <summary>
    /// Whether the rating has to be taken together with an <c>insoweit erfahrene
    /// Fachkraft</c>.
    /// </summary>
    public static bool RequiresExpert(ChildProtectionRating rating) => rating >= ChildProtectionRating.LatentRisk;

    /// <summary>
    /// Whether the rating obliges informing the youth office (only in the case of acute risk).
    /// </summary>
    public static bool RequiresYouthOffice(ChildProtectionRating rating) =>
        rating == ChildProtectionRating.AcuteRisk;

    public static IReadOnlyList<ChildProtectionIssue> Check(ChildProtectionInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        List<ChildProtectionIssue> issues = [];

        // An empty indicator set is reported, not rejected; Compose still writes every indicator
        // unticked.
        if (input.Indicators.Count == 0)
        {
            issues.Add(ChildProtectionIssue.NoIndicators);
        }

        if (String.IsNullOrWhiteSpace(input.Observations))
        {
            issues.Add(ChildProtectionIssue.ObservationsMissing);
        }

        // Name and date are both needed; a name without a date, or a date without a name, still
        // counts as not consulted.
        if (RequiresExpert(input.Rating) && (String.IsNullOrWhiteSpace(input.ExpertName) || input.ExpertConsultedOn is null))
        {
            issues.Add(ChildProtectionIssue.ExpertNotConsulted);
        }

        // Either party left out of the conversation needs a reason; when both were involved, no
        // note is required, even an empty one.
        if ((!input.GuardiansInvolved || !input.ChildInvolved) && String.IsNullOrWhiteSpace(input.InvolvementNote))
        {
            issues.Add(ChildProtectionIssue.InvolvementReasonMissing);
        }

        // A plan or an offer of support satisfies this on its own; both only need to be empty for
        // the issue to be raised. The rule relies on the rating enum's order, so every rating from
        // SupportNeeded upwards is covered.
        if (input.Rating >= ChildProtectionRating.SupportNeeded
            && String.IsNullOrWhiteSpace(input.ProtectionPlan)
            && String.IsNullOrWhiteSpace(input.SupportOffered))
        {
            issues.Add(ChildProtectionIssue.ProtectionPlanMissing);
        }

        if (RequiresYouthOffice(input.Rating) && !input.YouthOfficeInformed)
        {
            issues.Add(ChildProtectionIssue.YouthOfficeNotInformed);
        }

        if (input.Rating >= ChildProtectionRating.SupportNeeded && input.ReviewDate is null)
        {
            issues.Add(ChildProtectionIssue.ReviewDateMissing);
        }

        return issues;
    }

    public static string Title(string? caseAlias, DateOnly date)
    {
        string name = Localization.CoreStrings.Get("CP_Title");
        // With no alias the title falls back to name and date, and no dangling separator is left.
        string alias = String.IsNullOrWhiteSpace(caseAlias) ? String.Empty : $" – {caseAlias}";

        // The short date pattern of the current culture is used, so the same date renders
        // differently in different locales.
        return $"{name}{alias} – {date.ToString("d", CultureInfo.CurrentCulture)}";
    }

    /// <summary>
    /// Writes the assessment into the document in a fixed order:
    /// indicators first, then the expert, then the rating and who was reached, then the
    /// plan and the review date, and the youth office last. Every gap is marked in
    /// the text, not filled in.
    /// </summary>
    public static IReadOnlyList<DraftSection> Compose(ChildProtectionInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        CultureInfo culture = CultureInfo.CurrentCulture;
        // Every date in the document goes through this helper, so all of them share one culture
        // and one format.
        string D(DateOnly d) => d.ToString("d", culture);

        string notSpecified = Localization.CoreStrings.Get("CP_NotSpecified");
        List<DraftSection> sections = [];

        // Occasion
        StringBuilder occasion = new();
        occasion.AppendLine($"{Localization.CoreStrings.Get("CP_AssessmentDate")}: {D(input.Date)}");
        occasion.AppendLine($"{Localization.CoreStrings.Get("CP_ChildrenConcerned")}: {Or(input.ChildrenConcerned, notSpecified)}");
        if (!String.IsNullOrWhiteSpace(input.Author))
        {
            occasion.AppendLine($"{Localization.CoreStrings.Get("CP_Author")}: {input.Author.Trim()}");
        }

        // TrimEnd removes the final line break added by AppendLine, so sections end without
        // trailing blank lines.
        sections.Add(new DraftSection(Localization.CoreStrings.Get("CP_Sec_Occasion"), occasion.ToString().TrimEnd()));

        // Indicators and observations
        StringBuilder flags = new();
        // Every catalogue indicator is listed, with ticked and unticked ones side by side, so the
        // document shows what was considered as well as what was found. Their order follows the
        // enum declaration.
        foreach (ChildProtectionIndicator indicator in Enum.GetValues<ChildProtectionIndicator>())
        {
            // A duplicate entry in Indicators still gives a single tick.
            string mark = input.Indicators.Contains(indicator) ? "☒" : "☐";
            flags.AppendLine($"{mark} {IndicatorLabel(indicator)}");
        }

        if (!String.IsNullOrWhiteSpace(input.Observations))
        {
            flags.AppendLine();
            flags.AppendLine(Localization.CoreStrings.Get("CP_ObservationsLead"));
            flags.AppendLine(input.Observations.Trim());
        }

        sections.Add(new DraftSection(Localization.CoreStrings.Get("CP_Sec_Indicators"), flags.ToString().TrimEnd()));

        // The insoweit erfahrene Fachkraft
        StringBuilder expert = new();
        // The "outstanding" or "not required" line is written only when both name and date are
        // absent; if just one is given, the other shows as not specified, so a half-recorded
        // consultation is still visible in the text.
        if (String.IsNullOrWhiteSpace(input.ExpertName) && input.ExpertConsultedOn is null)
        {
            expert.AppendLine(RequiresExpert(input.Rating) ? Localization.CoreStrings.Get("CP_ExpertOutstanding") : Localization.CoreStrings.Get("CP_ExpertNotRequired"));
        }
        else
        {
            expert.AppendLine($"{Localization.CoreStrings.Get("CP_ExpertName")}: {Or(input.ExpertName, notSpecified)}");
            expert.AppendLine($"{Localization.CoreStrings.Get("CP_ExpertConsultedOn")}: {(input.ExpertConsultedOn is { } consultedOn ? D(consultedOn) : notSpecified)}");
        }

        sections.Add(new DraftSection(Localization.CoreStrings.Get("CP_Sec_Expert"), expert.ToString().TrimEnd()));

        // The conclusion
        StringBuilder rating = new();
        rating.AppendLine($"{Localization.CoreStrings.Get("CP_Rating")}: {RatingLabel(input.Rating)}");
        if (!String.IsNullOrWhiteSpace(input.RatingReason))
        {
            rating.AppendLine();
            rating.AppendLine(input.RatingReason.Trim());
        }

        sections.Add(new DraftSection(Localization.CoreStrings.Get("CP_Sec_Rating"), rating.ToString().TrimEnd()));

        // Who was involved
        StringBuilder involvement = new();
        involvement.AppendLine($"{Localization.CoreStrings.Get("CP_GuardiansInvolved")}: {YesNo(input.GuardiansInvolved)}");
        involvement.AppendLine($"{Localization.CoreStrings.Get("CP_ChildInvolved")}: {YesNo(input.ChildInvolved)}");
        if (!String.IsNullOrWhiteSpace(input.InvolvementNote))
        {
            involvement.AppendLine();
            involvement.AppendLine(input.InvolvementNote.Trim());
        }

        sections.Add(new DraftSection(Localization.CoreStrings.Get("CP_Sec_Involvement"), involvement.ToString().TrimEnd()));

        // The plan and the review, then the youth office step
        StringBuilder plan = new();
        if (!String.IsNullOrWhiteSpace(input.SupportOffered))
        {
            plan.AppendLine(Localization.CoreStrings.Get("CP_SupportOfferedLead"));
            plan.AppendLine(input.SupportOffered.Trim());
        }

        if (!String.IsNullOrWhiteSpace(input.ProtectionPlan))
        {
            // The blank line separates blocks only once something has already been written, so the
            // section never begins with an empty line.
            if (plan.Length > 0) plan.AppendLine();
            plan.AppendLine(Localization.CoreStrings.Get("CP_ProtectionPlanLead"));
            plan.AppendLine(input.ProtectionPlan.Trim());
        }

        if (input.ReviewDate is { } reviewDate)
        {
            if (plan.Length > 0) plan.AppendLine();
            plan.AppendLine($"{Localization.CoreStrings.Get("CP_ReviewDate")}: {D(reviewDate)}");
        }

        // An empty plan section still states that nothing was specified, so a gap shows in the
        // text and is not left blank.
        sections.Add(new DraftSection(Localization.CoreStrings.Get("CP_Sec_Plan"), plan.Length == 0 ? notSpecified : plan.ToString().TrimEnd()));

        StringBuilder youthOffice = new();
        youthOffice.AppendLine($"{Localization.CoreStrings.Get("CP_YouthOfficeInformed")}: {YesNo(input.YouthOfficeInformed)}");
        // Date and contact are written only when the office was informed; a missing date or
        // contact is marked as not specified, not left out.
        if (input.YouthOfficeInformed)
        {
            youthOffice.AppendLine($"{Localization.CoreStrings.Get("CP_YouthOfficeInformedOn")}: {(input.YouthOfficeInformedOn is { } informedOn ? D(informedOn) : notSpecified)}");
            youthOffice.AppendLine($"{Localization.CoreStrings.Get("CP_YouthOfficeContact")}: {Or(input.YouthOfficeContact, notSpecified)}");
        }
        else if (RequiresYouthOffice(input.Rating))
        {
            youthOffice.AppendLine(Localization.CoreStrings.Get("CP_YouthOfficeRequired"));
        }

        sections.Add(new DraftSection(Localization.CoreStrings.Get("CP_Sec_YouthOffice"), youthOffice.ToString().TrimEnd()));

        return sections;
    }

    /// <summary>
    /// The follow-ups the assessment creates on its own: the agreed review, and the expert
    /// consultation and the youth office notification that are still outstanding.
    /// </summary>
    public static IReadOnlyList<WorkTask> FollowUpTasks(ChildProtectionInput input, Guid caseId, DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(input);

        List<WorkTask> tasks = [];

        if (input.ReviewDate is { } reviewDate)
        {
            tasks.Add(new WorkTask
            {
                CaseId = caseId,
                Title = Localization.CoreStrings.Get("CP_TaskReview"),
                DueDate = reviewDate,
                Priority = input.Rating >= ChildProtectionRating.LatentRisk ? TaskPriority.High : TaskPriority.Normal,
            });
        }

        // This condition matches the one in Check, so the open consultation that is listed as an
        // issue always has a matching task due today.
        if (RequiresExpert(input.Rating)
            && (String.IsNullOrWhiteSpace(input.ExpertName) || input.ExpertConsultedOn is null))
        {
            tasks.Add(new WorkTask
            {
                CaseId = caseId,
                Title = Localization.CoreStrings.Get("CP_TaskExpert"),
                DueDate = today,
                Priority = TaskPriority.High,
            });
        }

        // Mirrors the youth office check in Check; the task is due today with high priority
        // because only acute risk triggers it.
        if (RequiresYouthOffice(input.Rating) && !input.YouthOfficeInformed)
        {
            tasks.Add(new WorkTask
            {
                CaseId = caseId,
                Title = Localization.CoreStrings.Get("CP_TaskYouthOffice"),
                DueDate = today,
                Priority = TaskPriority.High,
            });
        }

        return tasks;
    }

    /// <summary>
    /// The resource key is built from the enum member name, so renaming a member needs a matching
    /// CP_Ind_ string.
    /// </summary>
    public static string IndicatorLabel(ChildProtectionIndicator indicator)
        => Localization.CoreStrings.Get($"CP_Ind_{indicator}");

    /// <summary>
    /// As with indicators, renaming a rating member needs a matching CP_Rating_ resource key.
    /// </summary>
    public static string RatingLabel(ChildProtectionRating rating)
        => Localization.CoreStrings.Get($"CP_Rating_{rating}");

    private static string YesNo(bool value) => Localization.CoreStrings.Get(value ? "CP_Yes" : "CP_No");

    /// <summary>
    /// Whitespace-only values count as missing and fall back; given values are trimmed before they
    /// are written.
    /// </summary>
    private static string Or(string? value, string fallback)
        => String.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
}
