using System.Globalization;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Turns an activity report (ADR-23) into the canonical formatting model and provides the inputs for the archive
/// entry.
///
/// There is one content definition for every format: <see cref="Build"/> produces the document model, the
/// formatting pipeline renders it to PDF, the same model is exported as Excel, and <see cref="Subject"/>
/// derives the archive links. The PDF is therefore a real formatted document — real table headers that repeat on
/// every page, a page for the activity records, page numbering, provenance — not a snapshot of a screen layout.
///
/// "de-DE" is invariant culture data, never user interface text, and stays outside the string table.
/// </summary>
public static class ActivityReportDocument
{
    /// <summary>
    /// Fixed German formatting (decimal comma, dd.MM.yyyy) independent of the user's culture.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>Document title — also used as the name of the sheet in the exported worksheet.</summary>
    public static string Title => CoreStrings.Get("Rep_ActivityRecord");

    /// <summary>
    /// Builds the document model of a report. <paramref name="treatAsFinal"/> decides the closed/provisional state:
    /// exporting requires a close (ADR-23), so this only serves other render purposes and tests.
    /// </summary>
    public static DocumentModel Build(
        ActivityReport report,
        DateOnly today,
        DocumentBranding? branding = null,
        string? author = null,
        bool treatAsFinal = false)
    {
        ArgumentNullException.ThrowIfNull(report);

        var request = report.Request;
        var context = report.Context;

        var document = new DocumentModel
        {
            DocumentTypeId = "activity-record",
            Title = Title,
            Date = today,
            Branding = branding,
            Status = DocumentStatusLevel.Final,
            IsProvisional = !(report.IsClosed || treatAsFinal),
            Watermark = WatermarkKind.None,
        };

        // A total period has no bounds, so PeriodFrom and PeriodTo stay null in the document and
        // in its metadata.
        if (!request.Period.IsTotal)
        {
            document.PeriodFrom = request.Period.Start;
            document.PeriodTo = request.Period.End;
        }

        document.Metadata.CaseReference = context.FileNumber;
        // An explicit author wins; otherwise the worker name is used, which may itself be null.
        document.Metadata.Author = author ?? context.WorkerName;
        document.Metadata.OrganizationId = context.ProviderName;
        document.Metadata.DocumentTypeId = "activity-record";
        document.Metadata.PeriodFrom = document.PeriodFrom;
        document.Metadata.PeriodTo = document.PeriodTo;
        document.Metadata.Subject = PeriodLabel(request.Period);

        // Uses the same Subject the export uses, so the PDF and the Excel file carry identical
        // archive links.
        document.ArchiveSubject = Subject(report);

        var details = new DocumentSection(CoreStrings.Get("Rep_Details"));
        details.Blocks.Add(new KeyValueBlock(HeaderPairs(report)));
        document.Sections.Add(details);

        var activities = new DocumentSection(CoreStrings.Get("Rep_Activities"));
        activities.Blocks.Add(new TableBlock(Columns(report), Rows(report), Title));
        document.Sections.Add(activities);

        var summary = new DocumentSection(CoreStrings.Get("Rep_Summary"));
        summary.Blocks.Add(new KeyValueBlock(SummaryPairs(report)));
        if (report.UnsignedCount > 0)
        {
            summary.Blocks.Add(new ParagraphBlock(CoreStrings.Format("Rep_UnsignedNote", report.UnsignedCount)));
        }

        if (report.IsClosed)
        {
            summary.Blocks.Add(new ParagraphBlock(CoreStrings.Get("Rep_ClosedNote")));
        }

        if (report.FromSnapshot)
        {
            summary.Blocks.Add(new ParagraphBlock(
                CoreStrings.Format("Rep_SnapshotNote", report.Hash[..16]),
                Emphasis: false));
        }

        if (report.HashMismatch)
        {
            summary.Blocks.Add(new ParagraphBlock(CoreStrings.Get("Rep_HashMismatchNote")));
        }

        if (report.SnapshotWithheld)
        {
            summary.Blocks.Add(new ParagraphBlock(CoreStrings.Get("Rep_SnapshotWithheldNote")));
        }

        if (report.RedactedCount > 0)
        {
            summary.Blocks.Add(new ParagraphBlock(
                CoreStrings.Format("Rep_RedactedNote", report.RedactedCount)));
        }

        document.Sections.Add(summary);

        // Raw data in machine-readable form.
        document.Data = new
        {
            report.Request.Scope,
            Period = request.Period.Key,
            report.TotalMinutes,
            report.FaceToFaceMinutes,
            report.IndirectMinutes,
            report.SignedCount,
            report.UnsignedCount,
            report.TargetMinutes,
            report.Hash,
            Entries = report.Entries.Select(e => new
            {
                e.Id,
                e.Date,
                e.Start,
                e.End,
                e.Minutes,
                e.DisplayText,
                ContactMode = e.ContactMode.ToString(),
                SignatureState = e.SignatureState.ToString(),
                e.CaseId,
                e.CaseLabel,
                e.WorkerId,
                e.WorkerName,
                e.IsLocked,
            }),
        };
        return document;
    }

    /// <summary>Archive links based on the report — same rules as the Excel export.</summary>
    public static ArchiveSubject Subject(ActivityReport report)
    {
        ArgumentNullException.ThrowIfNull(report);
        var request = report.Request;

        // OfType drops entries without a case and the Where drops Guid.Empty. The requested case
        // is still linked when the report has no entries.
        var caseIds = report.Entries.Select(e => e.CaseId).OfType<Guid>().Where(id => id != Guid.Empty);
        if (request.CaseId is { } caseId && caseId != Guid.Empty)
        {
            caseIds = caseIds.Append(caseId);
        }

        // The first argument is true only for worker scope. Start and end are null for a total
        // period, as in the document.
        return new ArchiveSubject(
            request.Scope == ActivityReportScope.Worker,
            request.CaseId,
            request.WorkerId,
            request.Period.Key,
            request.Period.IsTotal ? null : request.Period.Start,
            request.Period.IsTotal ? null : request.Period.End,
            caseIds.Distinct().OrderBy(id => id).ToList(),
            report.Entries.Select(e => e.Id).Distinct().OrderBy(id => id).ToList());
    }

    public static string PeriodLabel(ReportPeriod period)
        => period.Kind == ReportPeriodKind.Total ? CoreStrings.Get("Rep_Total") : period.Label(De);

    /// <summary>Fractional hour display ("1,25"), decimal comma and two decimals — the established report format.</summary>
    public static string Hours(int minutes) => (minutes / 60m).ToString("0.00", De);

    /// <summary>Clock-hour display "h:mm" for the duration column.</summary>
    public static string Duration(int minutes) => $"{minutes / 60}:{minutes % 60:00}";

    /// <summary>
    /// Any mode other than face-to-face or indirect shows a dash.
    /// </summary>
    public static string ContactLabel(ContactMode mode) => mode switch
    {
        ContactMode.FaceToFace => CoreStrings.Get("Rep_ClientContact"),
        ContactMode.Indirect => CoreStrings.Get("Rep_Indirect"),
        _ => "–",
    };

    /// <summary>
    /// Every state other than signed or declined counts as not signed.
    /// </summary>
    public static string SignatureLabel(SignatureState state) => state switch
    {
        SignatureState.Signed => CoreStrings.Get("Rep_Signed"),
        SignatureState.Declined => CoreStrings.Get("Rep_Declined"),
        _ => CoreStrings.Get("Rep_NotSigned"),
    };

    private static IReadOnlyList<KeyValuePair<string, string>> HeaderPairs(ActivityReport report)
    {
        var context = report.Context;
        var request = report.Request;
        var pairs = new List<KeyValuePair<string, string>>();
        if (request.Scope == ActivityReportScope.Case)
        {
            pairs.Add(new(CoreStrings.Get("Rep_Case"), context.CaseAlias ?? "–"));
        }

        pairs.Add(new(
            request.Period.Kind switch
            {
                ReportPeriodKind.Month => CoreStrings.Get("Rep_Month"),
                ReportPeriodKind.Year => CoreStrings.Get("Rep_Year"),
                _ => CoreStrings.Get("Rep_Period"),
            },
            PeriodLabel(request.Period)));
        pairs.Add(new(CoreStrings.Get("Rep_Worker"), context.WorkerName ?? "–"));
        if (request.Scope == ActivityReportScope.Case)
        {
            pairs.Add(new(CoreStrings.Get("Rep_Caseworker"), context.CaseworkerName ?? "–"));
            // Weekly and overall targets are optional and shown only in case scope. A worker
            // report shows the total hours alone.
            if (report.WeeklyTargetMinutes is { } weekly)
            {
                pairs.Add(new(CoreStrings.Get("Rep_HoursPerWeek"), Hours(weekly)));
            }

            if (report.TargetMinutes is { } target)
            {
                pairs.Add(new(CoreStrings.Get("Rep_HoursTarget"), Hours(target)));
            }

            pairs.Add(new(CoreStrings.Get("Rep_HoursActual"), Hours(report.TotalMinutes)));
            pairs.Add(new(CoreStrings.Get("Rep_FileNumber"), context.FileNumber ?? "–"));
        }
        else
        {
            pairs.Add(new(CoreStrings.Get("Rep_HoursTotal"), Hours(report.TotalMinutes)));
        }

        // A blank provider name leaves the row out instead of showing a dash.
        if (!string.IsNullOrWhiteSpace(context.ProviderName))
        {
            pairs.Add(new(CoreStrings.Get("Rep_Provider"), context.ProviderName));
        }

        return pairs;
    }

    private static IReadOnlyList<KeyValuePair<string, string>> SummaryPairs(ActivityReport report)
    {
        var pairs = new List<KeyValuePair<string, string>>
        {
            new(CoreStrings.Get("Rep_Entries"), report.EntryCount.ToString(De)),
            new(CoreStrings.Get("Rep_TotalHours"), Hours(report.TotalMinutes)),
            new(CoreStrings.Get("Rep_FaceToFace"), $"{Hours(report.FaceToFaceMinutes)} h ({report.FaceToFacePercent} %)"),
            new(CoreStrings.Get("Rep_IndirectWork"), $"{Hours(report.IndirectMinutes)} h ({report.IndirectPercent} %)"),
            new(
                CoreStrings.Get("Rep_Signed"),
                CoreStrings.Format("Rep_SignedOf", report.SignedCount, report.EntryCount)),
        };
        if (report.TargetMinutes is { } target)
        {
            // This label is a fixed literal, not read from the string table, so it is the same in
            // every language.
            pairs.Add(new("Soll / Haben", $"{Hours(target)} / {Hours(report.TotalMinutes)} h"));
        }

        // Only minutes with neither contact mode are listed, and only when there are some, so the
        // face-to-face and indirect shares can be read against the total.
        if (report.UnspecifiedMinutes > 0)
        {
            pairs.Add(new(CoreStrings.Get("Rep_NoContactMode"), Hours(report.UnspecifiedMinutes)));
        }

        return pairs;
    }

    /// <summary>
    /// Whether the report needs a context column — shared by the PDF and the Excel export.
    /// A report across cases or workers shows the context in every row; a report of one case by one worker
    /// needs no reference per line, the header says that once.
    /// </summary>
    public static bool ShowsContextColumn(ActivityReport report)
    {
        if (report.Request.Scope == ActivityReportScope.Worker)
        {
            return true;
        }

        // In case scope the column appears when no case is fixed or the entries span more than one
        // worker. With zero entries the distinct count is 0, so a fixed-case report shows no
        // column.
        return !report.Request.CaseId.HasValue
            || report.Entries.Select(e => e.WorkerId).Distinct().Count() > 1;
    }

    private static IReadOnlyList<string> Columns(ActivityReport report)
    {
        var columns = new List<string>
        {
            CoreStrings.Get("Rep_Date"),
            CoreStrings.Get("Rep_Time"),
            CoreStrings.Get("Rep_Activity"),
            CoreStrings.Get("Rep_Hours"),
            CoreStrings.Get("Rep_ContactMode"),
            CoreStrings.Get("Rep_Signature"),
        };
        if (ShowsContextColumn(report))
        {
            // Inserted at index 1, right after the date. Rows and total rows insert their extra
            // cell at the same index so cells stay under their headers.
            columns.Insert(1, ContextHeader(report));
        }

        return columns;
    }

    /// <summary>
    /// Header of the context column: "Case", "Worker" or both — whatever the report actually varies.
    /// A case report of one caseworker carries the worker in the header, not in every line.
    /// </summary>
    private static string ContextHeader(ActivityReport report)
    {
        var request = report.Request;
        // These flags must match those in ContextText, or the header names something other than
        // what the cells show. In worker scope crossWorker is always false.
        var crossCase = request.Scope == ActivityReportScope.Worker || !request.CaseId.HasValue;
        var crossWorker = request.Scope == ActivityReportScope.Case
            && (!request.WorkerId.HasValue || report.Entries.Select(e => e.WorkerId).Distinct().Count() > 1);

        // (false, false) occurs only when ShowsContextColumn is false, so it never reaches a
        // header. The remaining case is a fixed case with several workers.
        return (crossCase, crossWorker) switch
        {
            (true, true) => CoreStrings.Get("Rep_CaseAndWorker"),
            (true, false) => CoreStrings.Get("Rep_Case"),
            _ => CoreStrings.Get("Rep_Worker"),
        };
    }

    /// <summary>
    /// Gives "08:00–09:30", or just "08:00" without an end. Without a start it returns an empty
    /// string even if an end is set.
    /// </summary>
    public static string TimeRange(ActivityReportEntry e)
        => e.Start is not { } start
            ? string.Empty
            : e.End is not { } end
                ? start.ToString("HH:mm", De)
                : start.ToString("HH:mm", De) + "–" + end.ToString("HH:mm", De);

    /// <summary>Cell value of the context column — the text, not the hyperlink (the Word document uses texts too).</summary>
    private static string ContextText(ActivityReport report, ActivityReportEntry e)
    {
        var request = report.Request;
        var crossCase = request.Scope == ActivityReportScope.Worker || !request.CaseId.HasValue;
        var crossWorker = request.Scope == ActivityReportScope.Case
            && (!request.WorkerId.HasValue || report.Entries.Select(x => x.WorkerId).Distinct().Count() > 1);

        var parts = new List<string>();
        if (crossCase)
        {
            // An entry without a case label still gets the cross-case text, so the cell is never
            // empty in a cross-case report.
            parts.Add(e.CaseLabel ?? CoreStrings.Get("Rep_CrossCase"));
        }

        // Blank worker names are skipped instead of adding an empty line.
        if (crossWorker && !string.IsNullOrWhiteSpace(e.WorkerName))
        {
            parts.Add(e.WorkerName!);
        }

        // Case and worker go on separate lines within the cell. If neither applies, the cell is
        // the empty string.
        return string.Join("\n", parts);
    }

    private static IReadOnlyList<IReadOnlyList<string>> Rows(ActivityReport report)
    {
        var withContext = ShowsContextColumn(report);
        var rows = new List<IReadOnlyList<string>>();

        void AddRow(ActivityReportEntry e)
        {
            var cells = new List<string>
            {
                e.Date.ToString("dd.MM.yyyy", De),
                TimeRange(e),
                e.DisplayText,
                Hours(e.Minutes),
                ContactLabel(e.ContactMode),
                SignatureLabel(e.SignatureState),
            };
            if (withContext)
            {
                cells.Insert(1, ContextText(report, e));
            }

            rows.Add(cells);
        }

        void AddTotal(string label, int minutes)
        {
            // Same six cells as the base columns, with the label under the date and the hours in
            // the hours column, e.g. 90 minutes gives "1,50".
            var cells = new List<string> { label, string.Empty, string.Empty, Hours(minutes), string.Empty, string.Empty };
            if (withContext)
            {
                // Matches the context cell inserted in Columns and AddRow.
                cells.Insert(1, string.Empty);
            }

            rows.Add(cells);
        }

        // With groups, only the entries inside groups are listed, each group followed by its
        // subtotal. Entries outside every group do not appear.
        if (report.Groups.Count > 0)
        {
            foreach (var group in report.Groups)
            {
                foreach (var entry in group.Entries)
                {
                    AddRow(entry);
                }

                AddTotal(CoreStrings.Format("Rep_Subtotal", group.Title), group.Minutes);
            }
        }
        else
        {
            foreach (var entry in report.Entries)
            {
                AddRow(entry);
            }
        }

        // The grand total comes from TotalMinutes, not from adding the subtotals, so it can differ
        // if groups do not cover all entries.
        AddTotal(CoreStrings.Get("Rep_Total"), report.TotalMinutes);
        return rows;
    }
}
