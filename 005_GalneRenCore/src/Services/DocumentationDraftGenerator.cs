/*
 * Turns the recorded data of a finished appointment into a titled draft made of labelled text
 * sections. Generate builds the frame, course, assessment, agreements, next-steps and open-points
 * texts in that fixed order. It adds a section only when its text is non-empty, so sections keep
 * their order but any of them may be missing. Timeline markers are split by kind: professional
 * assessments feed the assessment section and all other kinds feed the course timeline. Times and
 * dates are formatted with the current culture, and fixed category names are looked up through
 * CoreStrings.
 */
using System.Globalization;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services;

/// <summary>
/// Generates a draft of the documentation (calm, factual, statements as received) from a finished appointment.
/// </summary>
public sealed class DocumentationDraftGenerator
{
    public DocumentationDraft Generate(DraftInput input, DraftLabels? labels = null)
    {
        ArgumentNullException.ThrowIfNull(input);
        // Callers may omit labels, in which case a default DraftLabels instance supplies every
        // section heading and prefix.
        labels ??= new DraftLabels();

        var appt = input.Appointment;
        var sections = new List<DraftSection>();

        var frame = BuildFrame(input, labels);
        if (frame.Length > 0)
            sections.Add(new DraftSection(labels.Frame, frame));

        var course = BuildCourse(input, labels);
        // The trimmed summary follows the timeline after one blank line, or stands alone as the
        // course text when no marker produced a line.
        if (!string.IsNullOrWhiteSpace(input.Summary))
            course = course.Length > 0
                ? course + Environment.NewLine + Environment.NewLine + input.Summary.Trim()
                : input.Summary.Trim();
        if (course.Length > 0)
            sections.Add(new DraftSection(labels.Course, course));

        var assessment = BuildAssessment(input);
        if (assessment.Length > 0)
            sections.Add(new DraftSection(labels.Assessment, assessment));

        var agreements = BuildAgreements(input.Agreements, labels);
        if (agreements.Length > 0)
            sections.Add(new DraftSection(labels.Agreements, agreements));

        var next = BuildList(input.NextSteps);
        if (next.Length > 0)
            sections.Add(new DraftSection(labels.NextSteps, next));

        var open = BuildList(input.OpenPoints);
        if (open.Length > 0)
            sections.Add(new DraftSection(labels.OpenPoints, open));

        // A custom kind text is used only when the kind is Other and that text is non-blank;
        // otherwise the kind is mapped to a localized label.
        var typeText = appt.Kind == AppointmentKind.Other && !string.IsNullOrWhiteSpace(appt.CustomKind)
            ? appt.CustomKind!
            : AppointmentKindText(appt.Kind);
        // The title has the form "kind – case alias – short date", for example a visit on the
        // appointment's date yields "<kind> – <alias> – <date in current-culture short format>".
        var title = $"{typeText} – {input.Case.Alias} – {appt.Date.ToString("d", CultureInfo.CurrentCulture)}";
        return new DocumentationDraft(title, sections);
    }

    private static string BuildFrame(DraftInput input, DraftLabels l)
    {
        var appt = input.Appointment;
        var lines = new List<string>();
        if (appt.ActualStart is { } start) lines.Add($"{l.Start}: {FormatTime(start)}");
        if (appt.ActualEnd is { } end) lines.Add($"{l.End}: {FormatTime(end)}");
        // Duration appears only when the calculator returns a value, so a frame can list start and
        // end without a duration line.
        var minutes = DurationCalculator.ActualMinutes(appt);
        if (minutes is { } m) lines.Add($"{l.Duration}: {DurationCalculator.FormatMinutes(m)}");
        if (!string.IsNullOrWhiteSpace(appt.Location)) lines.Add($"{l.Location}: {appt.Location!.Trim()}");
        if (input.PresentParticipantNames.Count > 0)
            lines.Add($"{l.Present}: {string.Join(", ", input.PresentParticipantNames)}");
        return string.Join(Environment.NewLine, lines);
    }

    private string BuildCourse(DraftInput input, DraftLabels l)
    {
        // SortOrder breaks ties between markers that share the same timestamp, which keeps their
        // relative order stable in the timeline.
        var rows = input.Markers
            .Where(mk => mk.Kind != StatementKind.ProfessionalAssessment)
            .OrderBy(mk => mk.At)
            .ThenBy(mk => mk.SortOrder)
            .ToList();

        var lines = new List<string>();
        foreach (var mk in rows)
        {
            var text = MarkerText(mk);
            // A marker with neither text nor quick label is skipped, so it leaves no empty
            // timestamp row.
            if (string.IsNullOrWhiteSpace(text)) continue;
            var prefix = mk.Kind switch
            {
                StatementKind.ReportedStatement => l.ReportedStatementPrefix + ": ",
                StatementKind.Organisational => l.OrganisationalPrefix + ": ",
                _ => string.Empty
            };
            // A category, when present, is shown in square brackets before the kind prefix, giving
            // rows like "<time> – [<category>] <prefix>: <text>".
            var cat = mk.Category is { } c ? $"[{ObservationCategoryText(c)}] " : string.Empty;
            lines.Add($"{FormatTime(mk.At)} – {cat}{prefix}{text}");
        }
        return string.Join(Environment.NewLine, lines);
    }

    private string BuildAssessment(DraftInput input)
    {
        // Each assessment marker with usable text becomes one dash line, ordered by time only.
        var texts = input.Markers
            .Where(mk => mk.Kind == StatementKind.ProfessionalAssessment)
            .OrderBy(mk => mk.At)
            .Select(MarkerText)
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Select(t => "– " + t);
        return string.Join(Environment.NewLine, texts);
    }

    private static string BuildAgreements(IReadOnlyList<Agreement> agreements, DraftLabels l)
    {
        var lines = new List<string>();
        foreach (var a in agreements)
        {
            // An agreement without a description is dropped entirely, even when it has a
            // responsible party or due date.
            if (string.IsNullOrWhiteSpace(a.Description)) continue;
            var part = new List<string> { a.Description.Trim() };
            // The parenthesis opened here is closed either by the due-date branch or by the else
            // branch. With a party and a due date the line reads "– Task (Party, <Until label>
            // <date>)". With only a party it reads "– Task (Party)", and with only a due date "–
            // Task (<Until label> <date>)".
            if (!string.IsNullOrWhiteSpace(a.ResponsibleParty)) part.Add("(" + a.ResponsibleParty!.Trim());
            if (a.DueDate is { } due)
            {
                var until = $"{l.Until} {due.ToString("d", CultureInfo.CurrentCulture)}";
                if (part.Count > 1) part[part.Count - 1] = $"{part[part.Count - 1]}, {until})";
                else part.Add($"({until})");
            }
            else if (part.Count > 1) part[part.Count - 1] += ")";
            lines.Add("– " + string.Join(" ", part));
        }
        return string.Join(Environment.NewLine, lines);
    }

    private static string BuildList(IReadOnlyList<string> items)
    {
        // Blank entries are dropped and the rest are trimmed and prefixed with a dash, one per
        // line.
        var lines = items.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => "– " + s.Trim());
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Free text wins over the quick label, and both are trimmed before use.
    /// </summary>
    private static string MarkerText(TimelineMarker mk)
        => !string.IsNullOrWhiteSpace(mk.Text) ? mk.Text!.Trim()
            : !string.IsNullOrWhiteSpace(mk.QuickLabel) ? mk.QuickLabel!.Trim()
            : string.Empty;

    private static string FormatTime(DateTimeOffset at) => at.ToString("t", CultureInfo.CurrentCulture);

    // Label mapping for fixed domain categories.
    private static string AppointmentKindText(AppointmentKind kind) =>
        Enum.IsDefined(kind) && kind != AppointmentKind.Other ? CoreStrings.Get("Kind_" + kind) : CoreStrings.Get("Draft_Appointment");

    /// <summary>
    /// Undefined enum values and Other both fall back to the default observation label.
    /// </summary>
    private static string ObservationCategoryText(ObservationCategory c) =>
        Enum.IsDefined(c) && c != ObservationCategory.Other ? CoreStrings.Get("Obs_" + c) : CoreStrings.Get("Obs_Default");
}
