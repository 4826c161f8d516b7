/*
 * Turns a masked DocumentModel into XLSX or CSV bytes. Render masks the model first, then picks
 * one of three paths. XLSX activity records get a template-style sheet with a header block and
 * time table, plus a check sheet. Other XLSX documents get one sheet per table. CSV writes only
 * the first table, then signatures and identification lines. Every XLSX path adds the signature
 * sheet and then the identification, in that order, because WriteIdentification footers only the
 * sheets that already exist.
 */
using System.Globalization;
using ClosedXML.Excel;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Export;
namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
///     DocumentModel-Renderer für CSV (FR-R-23) und XLSX. Für Dokumente mit
///     Aktivitätsprotokoll (<c>activity-record</c>, FR-R-24) entsteht ein
///     vorlagengemäßes Arbeitsblatt (Kopfblock + Tabelle) plus die Prüffeldliste
///     auf einem zweiten Blatt; sonst erhält jede TableBlock ein eigenes Blatt.
///     CSV nutzt die erste Tabelle als Datei.
/// </summary>
/// <remarks>
///     Maskierung vor dem Rendern (FR-EXPORT-18) — siehe <see cref="TextBlockerRedaction" />.
/// </remarks>
public sealed class SpreadsheetRenderer : IDocumentRenderer
{
    /// <summary>
    /// Short accessor for localized strings. Column and key matching throughout compare table
    /// headers with these texts, so headers must be produced with the same localization.
    /// </summary>
    private static string S(string key)
    {
        return CoreStrings.Get(key);
    }

    /// <summary>
    /// German culture used for parsing dates and decimal hours (comma decimal separator) and for
    /// month names and number output.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>
    /// Border colour for the activity-record grid.
    /// </summary>
    private static readonly XLColor GridColor = XLColor.FromHtml("#BFBFBF");

    /// <summary>
    /// Fill for the unused target/actual cells C through the last column in the caseworker row of
    /// the header block.
    /// </summary>
    private static readonly XLColor ShadeColor = XLColor.FromHtml("#F2F2F2");

    /// <summary>
    /// Only these two formats are handled. Render treats any format other than Csv as XLSX.
    /// </summary>
    public IReadOnlySet<ExportFormat> SupportedFormats { get; } = new HashSet<ExportFormat>
    {
        ExportFormat.Csv, ExportFormat.Xlsx
    };

    public byte[] Render(DocumentModel source, ExportFormat format)
    {
        // Masking runs before any branch, so every output path works on the redacted model and
        // never on the source.
        var model = TextBlockerRedaction.MaskDocument(source);
        // An activity record exported as CSV skips the template layout and falls through to the
        // generic first-table CSV.
        if (format != ExportFormat.Csv && model.DocumentTypeId == "activity-record")
        {
            return RenderActivityRecord(model);
        }

        // Tables in document order with their sheet captions; shared by both generic renderers.
        var tables = Collect(model);
        return format == ExportFormat.Csv
            ? RenderCsv(tables, model)
            : RenderXlsx(tables, model);
    }

    /// <summary>XLSX als vorlagengemäßes Aktivitätsprotokoll (FR-R-24).</summary>
    private static byte[] RenderActivityRecord(DocumentModel model)
    {
        using var wb = new XLWorkbook();
        // The template sheet comes first and takes its name from the document title, cleaned for
        // Excel by SheetName.
        var ws = wb.Worksheets.Add(SheetName(model.Title));
        var blocks = model.Sections.SelectMany(s => s.Blocks).ToList();
        // Only the first key-value block feeds the header and only the first table feeds the time
        // grid; later blocks appear only on the check sheet.
        var headerBlock = blocks.OfType<KeyValueBlock>().FirstOrDefault();
        var table = blocks.OfType<TableBlock>().FirstOrDefault();

        // A context column is the first column not among the base activity columns. When one
        // exists, the grid is six columns wide instead of five.
        var contextIdx = ContextColumnIndex(table);
        var totalColumns = contextIdx >= 0 ? 6 : 5;
        // Returns the next free row after the header block, so the column headings start directly
        // below it.
        var row = WriteActivityHeader(ws, model, headerBlock, contextIdx, totalColumns);

        if (table != null)
        {
            var cols = table.Columns;
            // Lookups are case-insensitive and return -1 when absent; At then yields empty strings
            // for that column in every row.
            var dateIdx = IndexOf(cols, S("Rep_Date"));
            var timeIdx = IndexOf(cols, S("Rep_Time"));
            var activityIdx = IndexOf(cols, S("Rep_Activity"));
            var hoursIdx = IndexOf(cols, S("Rep_Hours"));
            // The time heading is reused with the from/to suffixes for the two split time columns.
            var timeHeader = timeIdx >= 0 ? cols[timeIdx] : S("Rep_Time");

            var c = 1;
            WriteHeaderCell(ws, row, c++, dateIdx >= 0 ? cols[dateIdx] : S("Rep_Date"));
            if (contextIdx >= 0)
            {
                WriteHeaderCell(ws, row, c++, cols[contextIdx]);
            }

            // The activity heading stays empty on purpose, as the inline note says.
            WriteHeaderCell(ws, row, c++, string.Empty); // Aktivität (Mehrzeilen-Zellen nehmen es mit auf)
            WriteHeaderCell(ws, row, c++, timeHeader + " " + S("Rep_TimeFrom"));
            WriteHeaderCell(ws, row, c++, timeHeader + " " + S("Rep_TimeTo"));
            WriteHeaderCell(ws, row, c, hoursIdx >= 0 ? cols[hoursIdx] : S("Rep_Hours"));
            row++;

            foreach (var source in table.Rows)
            {
                var date = At(source, dateIdx);
                // A range such as "08:00–14:05" becomes From "08:00" and To "14:05". Any value
                // without exactly one en dash lands whole in From.
                var timeRange = SplitTimeRange(At(source, timeIdx));
                // Decimal hours become h:mm, for example 5,05 becomes "5:03".
                var duration = DurationText(At(source, hoursIdx));
                // A row whose date cell is not a dd.MM.yyyy date counts as a summary row, for
                // example a totals line. Such a row is bolded, shaded and right-aligns its hours.
                var isSummary = !DateOnly.TryParseExact(date, "dd.MM.yyyy", De, DateTimeStyles.None, out _);

                var col = 1;
                var dateCell = ws.Cell(row, col++);
                dateCell.Value = date;
                if (!isSummary)
                {
                    // Real dates are right-aligned. Summary labels in the date column stay
                    // left-aligned.
                    dateCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                }

                if (contextIdx >= 0)
                {
                    var ctxCell = ws.Cell(row, col++);
                    ctxCell.Value = At(source, contextIdx);
                    // Wrapping is switched on only for multi-line values, so single-line cells
                    // keep normal height.
                    if (At(source, contextIdx).Contains('\n'))
                    {
                        ctxCell.Style.Alignment.WrapText = true;
                    }
                }

                var activityCell = ws.Cell(row, col++);
                activityCell.Value = At(source, activityIdx);
                if (At(source, activityIdx).Contains('\n'))
                {
                    activityCell.Style.Alignment.WrapText = true;
                }

                ws.Cell(row, col++).Value = timeRange.From;
                ws.Cell(row, col++).Value = timeRange.To;
                var hoursCell = ws.Cell(row, col);
                hoursCell.Value = duration;
                if (isSummary)
                {
                    // The shading covers the whole grid width, including the optional context
                    // column.
                    var range = ws.Range(row, 1, row, totalColumns);
                    range.Style.Font.Bold = true;
                    range.Style.Fill.BackgroundColor = XLColor.WhiteSmoke;
                    hoursCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                }

                row++;
            }
        }

        // The border grid spans from the title row down to the last written row, across the full
        // grid width.
        var lastRow = row - 1;
        if (lastRow >= 1)
        {
            var grid = ws.Range(1, 1, lastRow, totalColumns);
            grid.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            grid.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
            grid.Style.Border.OutsideBorderColor = GridColor;
            grid.Style.Border.InsideBorderColor = GridColor;
        }

        // Index of the activity column. The from, to and hours columns follow it, so the width
        // settings shift by one when a context column exists.
        var dataStartCol = contextIdx >= 0 ? 3 : 2;
        ws.Column(1).Width = 14;
        if (contextIdx >= 0)
        {
            ws.Column(2).Width = 22;
        }

        ws.Column(dataStartCol).Width = 52;
        ws.Column(dataStartCol + 1).Width = 11;
        ws.Column(dataStartCol + 2).Width = 11;
        ws.Column(dataStartCol + 3).Width = 10;
        ws.PageSetup.PageOrientation = XLPageOrientation.Landscape;
        // Fits the grid to one page width in landscape for printing.
        ws.PageSetup.PagesWide = 1;

        // Sheet order is template sheet, check sheet, signatures, then identification.
        // Identification must be last so its footer reaches all earlier sheets.
        WriteActivityDetailSheet(wb, model, table);
        WriteSignatureSheet(wb, model);
        WriteIdentification(wb, model);
        wb.Properties.Title = model.Title;
        // Falls back to the creator when no author is set.
        wb.Properties.Author = model.Metadata.Author ?? model.Metadata.Creator;
        wb.Properties.Company = model.Branding?.OrganizationName ?? string.Empty;
        using var stream = new MemoryStream();
        wb.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>
    ///     Prüfblatt: Status, Schlüssel-Wert-Abschnitte mit Überschriften,
    ///     Absätze und die vollständige Tabelle.
    /// </summary>
    private static void WriteActivityDetailSheet(XLWorkbook wb, DocumentModel model, TableBlock? table)
    {
        var ws = wb.Worksheets.Add(S("Rep_CheckSheet"));
        var status = ws.Cell(1, 1);
        var statusText = ws.Cell(1, 2);
        status.Value = S("Doc_Status");
        status.Style.Font.Bold = true;
        // The provisional flag overrides the stored status, so a provisional document shows the
        // Provisional level whatever Status holds.
        statusText.Value =
            (model.IsProvisional ? DocumentStatusLevel.Provisional : model.Status).ToString();
        // Row 2 stays empty between the status line and the first section.
        var row = 3;
        foreach (var section in model.Sections)
        {
            foreach (var block in section.Blocks)
            {
                // Only key-value and paragraph blocks are written in this loop. Tables are
                // appended once at the end, and other block types are skipped.
                if (block is KeyValueBlock kv)
                {
                    // The section heading appears only above key-value blocks. Paragraph-only
                    // sections show no heading.
                    if (!string.IsNullOrWhiteSpace(section.Heading))
                    {
                        ws.Cell(row, 1).Value = section.Heading;
                        ws.Cell(row, 1).Style.Font.Bold = true;
                        row++;
                    }

                    foreach (var pair in kv.Pairs)
                    {
                        ws.Cell(row, 1).Value = pair.Key;
                        ws.Cell(row, 2).Value = pair.Value;
                        row++;
                    }

                    // A blank row separates each key-value block from what follows.
                    row++;
                    continue;
                }

                if (block is ParagraphBlock p)
                {
                    ws.Cell(row, 1).Value = p.Text;
                    if (p.Emphasis)
                    {
                        ws.Cell(row, 1).Style.Font.Bold = true;
                    }

                    row++;
                }
            }
        }

        if (table != null)
        {
            row++; // Trennzeile
            // Unlike the template sheet, this writes every column and every cell of the table
            // unchanged, so it works as the complete check copy.
            for (var c = 0; c < table.Columns.Count; c++)
            {
                WriteHeaderCell(ws, row, c + 1, table.Columns[c]);
            }

            row++;
            foreach (var source in table.Rows)
            {
                for (var c = 0; c < source.Count; c++)
                {
                    var value = source[c] ?? string.Empty;
                    var cell = ws.Cell(row, c + 1);
                    cell.Value = value;
                    if (value.Contains('\n'))
                    {
                        cell.Style.Alignment.WrapText = true;
                    }
                }

                row++;
            }
        }
        // Column widths are fitted to the content, since this sheet has no fixed layout.
        ws.Columns().AdjustToContents();
    }

    /// <summary>
    /// Shared heading style for the check sheet, template grid and signature sheet: bold text on a
    /// WhiteSmoke fill.
    /// </summary>
    private static void WriteHeaderCell(IXLWorksheet ws, int row, int column, string text)
    {
        var cell = ws.Cell(row, column);
        cell.Value = text;
        cell.Style.Font.Bold = true;
        cell.Style.Fill.BackgroundColor = XLColor.WhiteSmoke;
    }

    /// <summary>
    ///     Zwei-Spalten-Kopfblock in Vorlagenreihenfolge Fall/Monat/Jahr,
    ///     Zeitraum, Leistungserbringer/Fachkraft, Wochenstunden; Soll-/Ist-Stunden
    ///     stehen bei Protokollen ohne Zusatzspalte in den Spalten C–E.
    /// </summary>
    private static string[] TopBlockKeys =>
    [
        S("Rep_Case"), S("Rep_Month"), S("Rep_Year"), S("Rep_Period"), S("Rep_Worker"),
        S("Rep_Caseworker"), S("Rep_HoursPerWeek")
    ];

    /// <summary>
    /// Writes the title, the association line and the key-value header, and returns the first free
    /// row below them. Rows 1–2 are always written, so the result is at least 3.
    /// </summary>
    private static int WriteActivityHeader(IXLWorksheet ws, DocumentModel model,
        KeyValueBlock? header, int contextIdx, int totalColumns)
    {
        var row = 1;
        var title = ws.Cell(row, 1);
        title.Value = model.Title;
        title.Style.Font.Bold = true;
        title.Style.Font.FontSize = 18;
        title.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
        // The title is merged across the full grid width so it spans the table below.
        if (totalColumns >= 2)
        {
            ws.Range(row, 1, row, totalColumns).Merge();
        }

        ws.Row(row).Height = 30;
        row++;

        // The title is repeated as the label in column A of row 2, and the metadata subject goes
        // next to it in column B.
        ws.Cell(row, 1).Value = model.Title; // Label-Spalte A wie in der Vorlage
        var association = model.Metadata.Subject;
        if (!string.IsNullOrEmpty(association))
        {
            var associationCell = ws.Cell(row, 2);
            associationCell.Value = association; // Spitzenverband in B2
            associationCell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
        }

        row++;

        if (header == null)
        {
            // Without a key-value block, the table starts right after row 2.
            return row;
        }

        var pairs = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in header.Pairs)
        {
            // Copying into a dictionary means that with duplicate keys the last pair wins.
            pairs[key] = value;
        }
        // The target/actual figures go into C–E only when there is no context column. With a sixth
        // column the layout would collide, and both values must be present.
        var subsidySplit = contextIdx < 0
                           && pairs.ContainsKey(S("Rep_HoursTarget"))
                           && pairs.ContainsKey(S("Rep_HoursActual"));

        // Header rows follow the fixed TopBlockKeys order, not the order of the block. Keys
        // missing from the block are skipped without leaving a gap.
        foreach (var key in TopBlockKeys)
        {
            if (!pairs.TryGetValue(key, out var value))
            {
                continue;
            }

            ws.Cell(row, 1).Value = key;
            ws.Cell(row, 1).Style.Font.Bold = true;
            if (key == S("Rep_Month")
                && model.PeriodFrom is { } month)
            {
                // When the model has a period start, the month value is replaced by its full
                // German month name taken from that date.
                value = month.ToString("MMMM", De); // Vorlage: Monat ausgeschrieben
            }

            var cell = ws.Cell(row, 2);
            if (key == S("Rep_HoursPerWeek"))
            {
                cell.Value = TrimHours(value);
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            }
            else
            {
                cell.Value = value;
            }

            if (subsidySplit && key == S("Rep_Month"))
            {
                // The target hours share the month row and the actual hours share the worker row,
                // both in columns C–E.
                WriteFlsRow(ws, row, S("Rep_TargetShort"), TrimHours(pairs[S("Rep_HoursTarget")]));
            }
            else if (subsidySplit && key == S("Rep_Worker"))
            {
                WriteFlsRow(ws, row, S("Rep_ActualShort"), TrimHours(pairs[S("Rep_HoursActual")]));
            }
            else if (subsidySplit && key == S("Rep_Caseworker") && totalColumns >= 3)
            {
                ws.Range(row, 3, row, totalColumns).Style.Fill.BackgroundColor = ShadeColor;
            }

            row++;
        }

        // Aktenzeichen (Vorlage: letzte Zeile, Wert in Spalte B)
        if (pairs.TryGetValue(S("Rep_FileNumber"), out var fileNumber))
        {
            // The file number comes after one blank row, below all other header rows.
            row++;
            ws.Cell(row, 1).Value = S("Rep_FileNumber");
            ws.Cell(row, 1).Style.Font.Bold = true;
            ws.Cell(row, 2).Value = fileNumber;
            row++;
        }

        return row;
    }

    /// <summary>
    /// Writes a fixed short marker in C, the given label in D and the value in E of an existing
    /// header row.
    /// </summary>
    private static void WriteFlsRow(IXLWorksheet ws, int row, string label, string value)
    {
        ws.Cell(row, 3).Value = S("Rep_FlsShort");
        ws.Cell(row, 3).Style.Font.Bold = true; // FL/S in C markiert
        ws.Cell(row, 4).Value = label;
        ws.Cell(row, 4).Style.Font.Bold = true;
        ws.Cell(row, 5).Value = value;
    }

    /// <summary>15,05 → „15,05", 15,00 → „15".</summary>
    private static string TrimHours(string value)
    {
        // Parses with German number rules. Whole numbers lose their decimals, so 15,00 gives "15".
        // Others keep at most two places, so 15,50 gives "15,5". Text that does not parse is
        // returned unchanged.
        return decimal.TryParse(value, NumberStyles.Number, De, out var number)
            ? number == decimal.Truncate(number)
                ? ((long)number).ToString(De)
                : number.ToString("0.##", De)
            : value;
    }

    /// <summary>
    /// Columns that belong to every activity table. Matching ignores case, the same as IndexOf.
    /// </summary>
    private static HashSet<string> BaseActivityColumns => new(StringComparer.OrdinalIgnoreCase)
    {
        S("Rep_Date"), S("Rep_Time"), S("Rep_Activity"), S("Rep_Hours"),
        S("Rep_ContactMode"), S("Rep_Signature")
    };

    /// <summary>
    ///     Index der ersten Zusatzspalte außerhalb der Grundspalten
    ///     (Art des Dienstes, Inhalt, Einheiten …); -1, wenn keine vorhanden ist.
    /// </summary>
    private static int ContextColumnIndex(TableBlock? table)
    {
        if (table == null)
        {
            return -1;
        }

        // Example: with columns Date, Time, Activity, Service, Hours, the result is 3. Only the
        // first extra column is used, and any further extra columns appear only on the check
        // sheet.
        for (var i = 0; i < table.Columns.Count; i++)
        {
            if (!BaseActivityColumns.Contains(table.Columns[i]))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Linear, case-insensitive search that returns the first match or -1.
    /// </summary>
    private static int IndexOf(IReadOnlyList<string> columns, string name)
    {
        for (var i = 0; i < columns.Count; i++)
        {
            if (string.Equals(columns[i], name, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    private static string At(IReadOnlyList<string> row, int index)
    {
        // A negative index, a short row or a null cell all yield an empty string, so callers never
        // need bounds checks.
        return index >= 0 && index < row.Count ? row[index] ?? string.Empty : string.Empty;
    }

    /// <summary>„08:00–14:05" → ("08:00", "14:05").</summary>
    private static (string From, string To) SplitTimeRange(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return (string.Empty, string.Empty);
        }

        // Splits on the en dash only, so a range written with a plain hyphen stays whole in From.
        var parts = value.Split('–');
        if (parts.Length != 2)
        {
            return (value.Trim(), string.Empty);
        }

        return (parts[0].Trim(), parts[1].Trim());
    }

    /// <summary>5,05 → „5:03" (h:mm, Vorlage); nicht-numerische Werte unverändert.</summary>
    private static string DurationText(string decimalHours)
    {
        if (string.IsNullOrWhiteSpace(decimalHours))
        {
            return string.Empty;
        }

        if (!decimal.TryParse(decimalHours, NumberStyles.Number, De, out var hours))
        {
            return decimalHours;
        }

        // Example: 5,05 h gives 303 minutes, which is 5 hours and 3 minutes, so "5:03". Math.Round
        // on a decimal rounds exact halves to the even minute.
        var minutes = (int)Math.Round(hours * 60m);
        return $"{minutes / 60}:{minutes % 60:00}";
    }

    private static string SheetName(string? title)
    {
        const string invalid = "*/:?[\\]";
        // Removes the characters Excel forbids in sheet names, trims, and falls back to a
        // localized default when nothing remains.
        var name = new string((title ?? S("Rep_ActivityRecord")).Where(ch => invalid.IndexOf(ch) < 0).ToArray()).Trim();
        if (name.Length == 0)
        {
            name = S("Rep_ActivityRecord");
        }

        // Excel limits sheet names to 31 characters.
        return name.Length > 31 ? name[..31] : name;
    }

    private static byte[] RenderXlsx(IReadOnlyList<(string? Caption, TableBlock Table)> tables, DocumentModel model)
    {
        using var wb = new XLWorkbook();
        // A document without tables still gets one sheet with its title and ISO date, so the
        // workbook is never empty.
        if (tables.Count == 0)
        {
            var summary = wb.Worksheets.Add(S("Doc_SheetDocument"));
            summary.Cell(1, 1).Value = model.Title;
            summary.Cell(1, 1).Style.Font.Bold = true;
            summary.Cell(2, 1).Value = model.Date.ToString("yyyy-MM-dd");
            summary.Columns().AdjustToContents();
        }

        // Excel sheet names are unique regardless of case, so the set of used names ignores case.
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var t = 0; t < tables.Count; t++)
        {
            var (caption, table) = tables[t];
            // The one-based table position feeds the fallback name for tables with no caption or
            // heading.
            var ws = wb.Worksheets.Add(UniqueSheetName(caption, t + 1, used));
            for (var c = 0; c < table.Columns.Count; c++)
            {
                var cell = ws.Cell(1, c + 1);
                cell.Value = table.Columns[c];
                cell.Style.Font.Bold = true;
                cell.Style.Fill.BackgroundColor = XLColor.WhiteSmoke;
            }

            for (var r = 0; r < table.Rows.Count; r++)
            {
                var values = table.Rows[r];
                for (var c = 0; c < values.Count; c++)
                {
                    var value = values[c] ?? string.Empty;
                    var cell = ws.Cell(r + 2, c + 1);
                    cell.Value = value;
                    if (value.Contains('\n'))
                    {
                        cell.Style.Alignment.WrapText = true; // Mehrzeilen-Einträge lesbar (FR-R-24)
                    }
                }
            }

            // The range covers the header row plus all data rows, and is at least one column wide
            // even for a table without columns.
            var lastRow = table.Rows.Count + 1;
            var lastCol = Math.Max(1, table.Columns.Count);
            ws.Range(1, 1, lastRow, lastCol).SetAutoFilter();
            // Keeps the header row visible while scrolling.
            ws.SheetView.FreezeRows(1);
            ws.Columns().AdjustToContents();
        }

        WriteSignatureSheet(wb, model);
        WriteIdentification(wb, model);
        wb.Properties.Title = model.Title;
        wb.Properties.Author = model.Metadata.Author ?? model.Metadata.Creator;
        wb.Properties.Company = model.Branding?.OrganizationName ?? string.Empty;
        using var stream = new MemoryStream();
        wb.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>Dokumentidentifikation: Fußzeile auf jedem Blatt + Blatt „Dokument" mit QR.</summary>
    private static void WriteIdentification(XLWorkbook wb, DocumentModel model)
    {
        // Without identification data, the workbook gets no footer, identification sheet or extra
        // properties.
        var identification = model.Identification;
        if (identification == null)
        {
            return;
        }

        string footerLeft = $"{S("Doc_IdentNumber")}: {identification.Number} · {S("Doc_IdentVersion")} {identification.Version}";
        string footerRight = "SHA-256: " + identification.ContentSha256;
        // The footer is applied only to sheets that exist at this point. The identification sheet
        // added below gets none.
        foreach (var sheet in wb.Worksheets)
        {
            sheet.PageSetup.Footer.Left.AddText(footerLeft);
            sheet.PageSetup.Footer.Right.AddText(footerRight);
        }

        var identSheet = wb.Worksheets.Add(S("Doc_IdentSheet"));
        var row = 1;
        foreach (var (key, value) in IdentificationQr.Lines(identification))
        {
            var keyCell = identSheet.Cell(row, 1);
            keyCell.Value = key;
            keyCell.Style.Font.Bold = true;
            identSheet.Cell(row, 2).Value = value;
            row++;
        }

        // One blank row separates the key-value lines from the merged, wrapped hint text.
        row++;
        identSheet.Cell(row, 1).Value = S("Doc_IdentHint");
        identSheet.Cell(row, 1).Style.Alignment.WrapText = true;
        identSheet.Range(row, 1, row, 2).Merge();
        identSheet.Row(row).Height = 45;
        identSheet.Column(1).Width = 24;
        identSheet.Column(2).Width = 72;
        using var qrStream = new MemoryStream(IdentificationQr.Png(identification, 4));
        // The QR image is placed two rows below the hint and scaled to 132×132.
        identSheet.AddPicture(qrStream).MoveTo(identSheet.Cell(row + 2, 1)).WithSize(132, 132);

        // The keyword text comes from the PDF renderer's helper.
        wb.Properties.Keywords = PdfRenderer.IdentificationKeywords(identification);
        wb.Properties.Subject = identification.Number;
        wb.CustomProperties.Add("RecordNumber", identification.Number);
        // The version is formatted with invariant culture, so it does not depend on the server
        // locale.
        wb.CustomProperties.Add("RecordVersion", identification.Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
        wb.CustomProperties.Add("RecordSha256", identification.ContentSha256);
    }

    private static byte[] RenderCsv(IReadOnlyList<(string? Caption, TableBlock Table)> tables, DocumentModel model)
    {
        var sb = new System.Text.StringBuilder();
        // Only the first table is exported. Without any table, a two-column fallback holds the
        // title and the ISO date.
        var table = tables.Count > 0
            ? tables[0].Table
            : new TableBlock([S("Doc_Title"), S("Rep_Date")], [new[] { model.Title, model.Date.ToString("yyyy-MM-dd") }]);
        // Fields are separated by semicolons and lines end in CRLF. Every field goes through
        // Escape.
        sb.Append(string.Join(';', table.Columns.Select(Escape))).Append("\r\n");
        foreach (var row in table.Rows)
        {
            // Mehrzeilen-Einträge in CSV als eine Zeile mit " / ".
            sb.Append(string.Join(';', row.Select(v => Escape((v ?? string.Empty).Replace("\n", " / "))))).Append("\r\n");
        }

        // The signature block follows one blank line and has its own heading row.
        var signatures = SignatureRows(model);
        if (signatures.Count > 0)
        {
            sb.Append("\r\n").Append(string.Join(';', SignatureColumns.Select(Escape))).Append("\r\n");
            foreach (var row in signatures)
            {
                sb.Append(string.Join(';', row.Select(Escape))).Append("\r\n");
            }
        }

        if (model.Identification is { } identification)
        {
            // The identification block starts with the sheet name as a one-field line, then one
            // key;value line per entry.
            sb.Append("\r\n").Append(Escape(S("Doc_IdentSheet"))).Append("\r\n");
            foreach (var (key, value) in IdentificationQr.Lines(identification))
            {
                sb.Append(Escape(key)).Append(';').Append(Escape(value)).Append("\r\n");
            }
        }

        // BOM aus Kompatibilität (Excel erkennt UTF-8 daran).
        var preamble = new byte[] { 0xEF, 0xBB, 0xBF };
        // The byte-order mark is placed in front of the UTF-8 text by copying both into one array.
        var bytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
        var result = new byte[preamble.Length + bytes.Length];
        Buffer.BlockCopy(preamble, 0, result, 0, preamble.Length);
        Buffer.BlockCopy(bytes, 0, result, preamble.Length, bytes.Length);
        return result;
    }

    /// <summary>
    /// Shared headings for the CSV signature block and the signature sheet, in the same order as
    /// the values in SignatureRows.
    /// </summary>
    private static string[] SignatureColumns =>
    [
        S("Rep_Signature"), S("Doc_Name"), S("Doc_SignedAt")
    ];

    private static IReadOnlyList<string[]> SignatureRows(DocumentModel model)
    {
        // Only signed or still-open slots are listed. A slot with no date gets an empty time cell,
        // and signing times are converted to local time.
        return model.Signatures.Where(s => s.HasSignature || s.IsOpen)
            .Select(s => new[]
            {
                s.Label,
                s.Name ?? string.Empty,
                s.SignedAt?.ToLocalTime().ToString("dd.MM.yyyy HH:mm", De) ?? string.Empty // Ortszeit
            })
            .ToList();
    }

    private static void WriteSignatureSheet(XLWorkbook wb, DocumentModel model)
    {
        var rows = SignatureRows(model);
        // No sheet is added when no signature qualifies.
        if (rows.Count == 0)
        {
            return;
        }

        var ws = wb.Worksheets.Add(S("Doc_SheetSignatures"));
        for (var c = 0; c < SignatureColumns.Length; c++)
        {
            WriteHeaderCell(ws, 1, c + 1, SignatureColumns[c]);
        }

        for (var r = 0; r < rows.Count; r++)
        {
            for (var c = 0; c < rows[r].Length; c++)
            {
                ws.Cell(r + 2, c + 1).Value = rows[r][c];
            }
        }

        ws.Columns().AdjustToContents();
    }

    private static string Escape(string field)
    {
        // Fields that contain the separator, a quote or a line break are wrapped in quotes, with
        // inner quotes doubled. For example, a"b becomes "a""b". All other fields are written
        // unchanged.
        if (field.IndexOfAny(new[] { ';', '"', '\n', '\r' }) >= 0)
        {
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }

        return field;
    }

    private static IReadOnlyList<(string? Caption, TableBlock Table)> Collect(DocumentModel model)
    {
        var result = new List<(string?, TableBlock)>();
        foreach (var section in model.Sections)
        {
            foreach (var block in section.Blocks)
            {
                if (block is TableBlock t)
                {
                    // The table caption wins. Without one, the section heading is used, and it may
                    // also be null.
                    result.Add((t.Caption ?? section.Heading, t));
                }
            }
        }

        return result;
    }

    private static string UniqueSheetName(string? raw, int index, HashSet<string> used)
    {
        const string invalid = "*/:?[\\]";
        // Cleans the name the same way as SheetName. A null name uses the numbered fallback.
        var name = new string((raw ?? string.Format(S("Doc_SheetFallback"), index)).Where(ch => invalid.IndexOf(ch) < 0).ToArray()).Trim();
        if (name.Length == 0)
        {
            name = string.Format(S("Doc_SheetFallback"), index);
        }

        // Cutting at 28 leaves room for a suffix such as " 12" within Excel's 31-character limit.
        if (name.Length > 28)
        {
            name = name[..28];
        }

        var candidate = name;
        var n = 1;
        // The first use keeps the plain name. Later duplicates become "Name 2", "Name 3" and so
        // on, because n is incremented before its first use. The loop also adds the final
        // candidate to the used set.
        while (!used.Add(candidate))
        {
            candidate = $"{name} {++n}";
        }

        return candidate;
    }
}
