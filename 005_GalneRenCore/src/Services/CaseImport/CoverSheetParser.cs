using System.Text.RegularExpressions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Casework;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Turns a caseworker cover sheet into a <see cref="CaseImportDraft"/>. The sheets look similar at first glance
/// (a title block, grouped blocks, sometimes a persons table) and differ in everything that matters: own address
/// versus household address, foster family versus parent, children and siblings, assigned professionals.
///
/// The category comes from the content, never from a filing bucket: a foster family with its own address leaf is
/// recognized as a foster family. Field names and roles are recognized through synonyms
/// (<see cref="CaseImportLabels"/>, <see cref="CaseImportRoles"/>) so that "Wohnadresse", "Anschrift" and
/// "Leiblicher Vater" all hit their field.
/// </summary>
public static class CoverSheetParser
{
    /// <summary>
    /// Parses a document. <paramref name="today"/> resolves short dates ("21.10.26") and is the bound for date
    /// plausibility warnings. Attribution is never decided here: sources stay open until a human answers.
    /// </summary>
    public static CaseImportDraft Parse(CaseImportDocument document, DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(document);
        var state = new State();

        foreach (CaseImportBlock block in document.Blocks)
        {
            switch (block.Kind)
            {
                case CaseImportBlockKind.Paragraph:
                    ProcessParagraph(state, block.Text!);
                    break;
                case CaseImportBlockKind.Table:
                    foreach (IReadOnlyList<string> row in block.Table!.Rows)
                    {
                        ProcessRow(state, row);
                    }
                    // A table cannot carry a pending label from a preceding paragraph, nor its list
                    // header into the next table.
                    state.PendingLabel = null;
                    state.ListColumns = null;
                    break;
            }
        }

        CaseImportDraft draft = Materialize(state, today);
        draft.SourceText = document.ToPlainText();
        if (document.RecognizedByOcr)
        {
            draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.TextRecognizedByOcr));
        }

        return draft;
    }

    // -------------------------------------------------------------------------------------------------------
    // Walking the document
    // -------------------------------------------------------------------------------------------------------

    private static void ProcessParagraph(State state, string text)
    {
        string line = CaseImportText.SingleLine(text);
        if (line.Length == 0 || CaseImportLabels.IsDocumentTitle(line))
        {
            return;
        }

        int colon = line.IndexOf(':');
        // The colon must sit within the first 48 characters and have text after it; "Tel.: 0123"
        // splits, while a trailing "Heading:" falls through to the section and pending-label
        // checks.
        if (colon is > 0 and <= 48 && colon < line.Length - 1)
        {
            string labelText = line[..colon];
            string value = line[(colon + 1)..].Trim();
            if (CaseImportLabels.Field(labelText) is { } labelled)
            {
                ApplyInline(state, labelled, labelText, value);
                return;
            }
            // "Am 27.01.2026:" inside a section heading must not become a field.
        }

        // A heading has no digits, is at most 80 characters and is not itself a field label;
        // "Kind:" would otherwise switch sections instead of waiting for its value.
        if (CaseImportLabels.Section(line) is (var section, var household) && line.Length <= 80 && !line.Any(char.IsDigit)
            && CaseImportLabels.Field(line.TrimEnd(':')) is null)
        {
            state.EnterSection(section, household);
            return;
        }

        // "Familiensituation Kind lebt psychisch kranker, suchtkranker Vater" – heading and value on one line,
        // without a colon.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Up to four leading words are tried as a label, and only on lines of at most 12 words;
        // longer lines are prose and get maxWords 0, so no prefix is tried.
        int maxWords = words.Length <= 12 ? Math.Min(4, words.Length) : 0;
        // Tier 0 tries exact labels from the longest prefix down; tier 1 then tries only the first
        // word against the synonym matcher, so a loose one-word match never beats a longer exact
        // one.
        for (int tier = 0; tier < 2; tier++)
        {
            for (int n = tier == 0 ? maxWords : Math.Min(1, maxWords); n >= 1; n--)
            {
                string candidate = string.Join(' ', words[..n]).TrimEnd(':');
                // Prefixes with digits or an "@" are values (dates, phones, e-mails), never
                // labels.
                if (candidate.Any(c => char.IsDigit(c) || c == '@'))
                {
                    continue;
                }

                if ((tier == 0 ? CaseImportLabels.ExactField(candidate) : CaseImportLabels.Field(candidate)) is { } field)
                {
                    ApplyInline(state, field, candidate, string.Join(' ', words[n..]));
                    return;
                }
            }
        }

        // A line that matched nothing is the value for a label left open by the previous
        // paragraph, and is consumed once.
        if (state.PendingLabel is { } pending)
        {
            ApplyInline(state, pending, state.PendingLabelText ?? string.Empty, line);
            state.PendingLabel = null;
        }
    }

    private static void ApplyInline(State state, ImportField field, string label, string value)
    {
        // Any new label cancels an older pending one, so a value is only ever attached to the
        // label directly before it.
        state.PendingLabel = null;
        if (string.IsNullOrWhiteSpace(value))
        {
            // "Abrechnung Familiensituation" with the value on the next line, or an empty table cell.
            state.PendingLabel = field;
            state.PendingLabelText = label;
            return;
        }

        // Empty values are not counted as recognized rows; only the later filled-in value is.
        state.RecognizedRows++;
        if (CaseImportLabels.IsCaseField(field))
        {
            state.CaseValues.Add((field, label, value));
        }
        else if (state.Section is ImportSection.Child or ImportSection.None)
        {
            // Stray labelled values outside a table live with the child.
            state.ColumnSlot(1).Add(field, value);
        }
    }

    private static void ProcessRow(State state, IReadOnlyList<string> rawCells)
    {
        // Null cells become empty strings so column indexes in all stay aligned with the table,
        // while cells keeps only the non-empty ones with their original index.
        List<string> all = rawCells.Select(c => c ?? string.Empty).ToList();
        List<(string Text, int Index)> cells = all
            .Select((c, i) => (Text: c.Trim(), Index: i))
            .Where(c => c.Text.Length > 0)
            .ToList();
        if (cells.Count == 0)
        {
            return;
        }

        if (cells.Count == 1 && CaseImportLabels.IsDocumentTitle(cells[0].Text))
        {
            return;
        }

        // A single-cell row is a section heading ("Elternteile", "Personen, die im Haushalt leben", ...) and must
        // not shift the column indexes.
        if (cells.Count == 1 && CaseImportLabels.Field(cells[0].Text) is null
            && CaseImportLabels.Section(cells[0].Text) is (var sectionOnly, var householdOnly))
        {
            state.EnterSection(sectionOnly, householdOnly);
            return;
        }

        // A label-named or role cell that merely starts a row is not a heading; only a section
        // name in column 0 with pure role cells after it counts as one.
        if (cells[0].Index == 0 && CaseImportLabels.Field(cells[0].Text) is null
            && CaseImportLabels.Section(cells[0].Text) is (var section, var household))
        {
            if (cells.Count > 1 && cells.Skip(1).All(c => CaseImportRoles.Match(c.Text) is not null))
            {
                // "Kind" over role values: section header plus role row in one table.
                state.EnterSection(section, household);
                SetColumnRoles(state, all);
                return;
            }
        }

        // Header row naming the person fields: "Rolle" | "Name", or "Rufname" | "Familienname" | ...
        if (TryListHeader(state, all))
        {
            return;
        }

        // A header already fixed the columns; every further row only fills them in. This must come before the
        // field-in-first-cell interpretation, otherwise an address column or a second "Name" column would be
        // mistaken for a label/value row.
        if (state.ListColumns is not null)
        {
            AddListRow(state, all);
            return;
        }

        // A roles row sets the roles of the person columns below it; only the child and parents
        // blocks take column roles, so a siblings list is never reinterpreted.
        if (cells.Count >= 1 && cells.All(c => c.Index > 0) && cells.All(c => CaseImportRoles.Match(c.Text) is not null)
            && state.Section is ImportSection.None or ImportSection.Child or ImportSection.Parents)
        {
            // First cell empty, every further cell a role: the roles of the following person columns.
            if (state.Section == ImportSection.None)
            {
                // Roles without any heading are read as a parents block, which also enables the
                // mother/father column fallback in ColumnSlot.
                state.EnterSection(ImportSection.Parents, null);
            }
            SetColumnRoles(state, all);
            return;
        }

        string firstText = all[0].Trim();
        int colon = firstText.IndexOf(':');

        // "Fallführender Jugendamt: Stadt Musterstadt – Herr Z" in a single cell: label and value share the cell.
        if (colon > 0 && colon < firstText.Length - 1 && cells.Count == 1
            && CaseImportLabels.Field(firstText[..colon]) is { } labelledCell)
        {
            ApplyInline(state, labelledCell, firstText[..colon], firstText[(colon + 1)..].Trim());
            return;
        }

        ImportField? first = CaseImportLabels.Field(firstText);
        if (first is null)
        {
            int firstColon = firstText.IndexOf(':');
            if (firstColon > 0 && CaseImportLabels.Field(firstText[..firstColon]) is { } labelled)
            {
                ApplyInline(state, labelled, firstText[..firstColon], firstText[(firstColon + 1)..].Trim());
                return;
            }

            // Inside a siblings block a row without a field label is a person row.
            if (state.Section is ImportSection.Siblings)
            {
                AddImplicitListRow(state, all);
            }

            return;
        }

        // Inside a siblings block a first cell that also names a role starts a person row.
        if ((state.Section is ImportSection.Siblings) && all.Count > 2
            && CaseImportRoles.Match(firstText) is not null)
        {
            AddImplicitListRow(state, all);
            return;
        }

        state.RecognizedRows++;

        if (CaseImportLabels.IsCaseField(first.Value))
        {
            // The first non-blank cell after the label is the case value; further columns are
            // ignored for case fields.
            string? value = all.Skip(1).FirstOrDefault(c => !string.IsNullOrWhiteSpace(c));
            if (value is not null)
            {
                state.CaseValues.Add((first.Value, firstText, value));
            }

            return;
        }

        // Person table: the first column labels the rows, the remaining columns are persons.
        for (int i = 1; i < all.Count; i++)
        {
            if (!string.IsNullOrWhiteSpace(all[i]))
            {
                state.ColumnSlot(i).Add(first.Value, all[i]);
            }
        }
    }

    /// <summary>
    /// A row right below a "Kind" / "Elternteile" header: every cell that names a relationship role becomes the
    /// role of its column, whatever the order of the other cells.
    /// </summary>
    private static void SetColumnRoles(State state, IReadOnlyList<string> cells)
    {
        // New column roles start fresh column slots, so values read under the previous roles stay
        // with their own persons.
        state.Columns.Clear();
        state.ColumnRoles.Clear();
        for (int i = 1; i < cells.Count; i++)
        {
            if (!string.IsNullOrWhiteSpace(cells[i]))
            {
                state.ColumnRoles[i] = CaseImportRoles.Match(cells[i]);
            }
        }

        state.RecognizedRows++;
    }

    /// <summary>
    /// A header row that only names fields ("Rufname" | "Familienname", "Straße" | "Hausnr." | "PLZ" | "Ort" …)
    /// describes the person columns of the following rows. Every remaining cell of such a row is a person column.
    /// </summary>
    private static bool TryListHeader(State state, IReadOnlyList<string> cells)
    {
        var columns = new Dictionary<int, ImportField>();
        for (int i = 0; i < cells.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(cells[i]))
            {
                continue;
            }

            if (CaseImportLabels.Field(cells[i]) is { } field && !CaseImportLabels.IsCaseField(field))
            {
                columns[i] = field;
            }
        }

        int filled = cells.Count(c => !string.IsNullOrWhiteSpace(c));
        // At least two field cells, and at least half of the filled cells, must be fields; with 2
        // fields among 5 filled cells (4 < 5) the row is data, not a header.
        if (columns.Count < 2 || columns.Count * 2 < filled)
        {
            return false;
        }

        // A label/value row ("Geburtsdatum" | "28.06.2015") is a child card, not a column header – unless the
        // value already names a person field, and apart from the classic two-column header "Role | Name".
        if (!columns.Values.Contains(ImportField.Name) && !columns.Values.Contains(ImportField.Role)
            && !columns.Values.Contains(ImportField.GivenName) && !columns.Values.Contains(ImportField.FamilyName))
        {
            return false;
        }

        // A two-cell row with a field label in column 0 that is not Role is a label/value pair,
        // e.g. "Name" | "Vorname" on a child card.
        if (columns.Count == 2 && columns.ContainsKey(0) && columns[0] != ImportField.Role && cells.Count == 2)
        {
            return false;
        }

        // A list header inside the child or parents block starts a siblings list; household
        // membership is kept from the block, or left open when there was no block.
        if (state.Section is ImportSection.None or ImportSection.Child or ImportSection.Parents)
        {
            state.EnterSection(ImportSection.Siblings, state.Section != ImportSection.None ? state.InHousehold : null);
        }

        state.ListColumns = columns;
        // Clearing Columns ends any column-per-person table so later rows cannot add to its slots.
        state.Columns.Clear();
        state.RecognizedRows++;
        return true;
    }

    /// <summary>
    /// A person row whose first cell names a relationship role, filled in dialect order instead of header order.
    /// </summary>
    private static void AddImplicitListRow(State state, IReadOnlyList<string> cells)
    {
        // Column 0 is the role and column 1 the name; the rest is typed by content: the first date
        // is the birth date, "@" means e-mail, digits-only phones are mobile, and the first
        // remaining text is the address.
        var columns = new Dictionary<int, ImportField> { [0] = ImportField.Role, [1] = ImportField.Name };
        for (int i = 2; i < cells.Count; i++)
        {
            string cell = cells[i];
            // DateOnly.MaxValue as the bound keeps short dates from being rejected while only
            // asking whether a cell is a date.
            if (CaseImportText.ParseDate(cell, DateOnly.MaxValue) is not null && !columns.ContainsValue(ImportField.BirthDate))
            {
                columns[i] = ImportField.BirthDate;
            }
            else if (cell.Contains('@'))
            {
                columns[i] = ImportField.EmailPrivate;
            }
            else if (CaseImportText.ParsePhones(cell).Count > 0 && !cell.Any(char.IsLetter))
            {
                columns[i] = ImportField.PhoneMobile;
            }
            else if (!columns.ContainsValue(ImportField.Address))
            {
                columns[i] = ImportField.Address;
            }
        }

        AddListRow(state, cells, columns);
    }

    private static void AddListRow(State state, IReadOnlyList<string> cells, Dictionary<int, ImportField>? overrideMap = null)
    {
        Dictionary<int, ImportField> map = overrideMap ?? state.ListColumns!;

        // List rows get their own slot each, unlike column tables where one slot collects a column
        // over many rows.
        var slot = new Slot { Section = state.Section, InHousehold = state.InHousehold };
        foreach ((int column, ImportField field) in map)
        {
            if (column >= cells.Count || string.IsNullOrWhiteSpace(cells[column]))
            {
                continue;
            }

            if (field == ImportField.Role)
            {
                slot.RoleText = CaseImportText.SingleLine(cells[column]);
                slot.Role = CaseImportRoles.Match(cells[column]);
            }
            else
            {
                slot.Add(field, cells[column]);
            }
        }

        // Dialect tables often close with a remark row ("Personen, die im Haushalt leben", "Erika … Tante
        // mütterlicherseits, lebt im Haushalt"). A row with neither person data nor a role is such a remark.
        if (!slot.HasPersonData && slot.RoleText is null)
        {
            return;
        }

        state.RecognizedRows++;
        state.Slots.Add(slot);
    }

    // -------------------------------------------------------------------------------------------------------
    // Building the draft
    // -------------------------------------------------------------------------------------------------------

    private static CaseImportDraft Materialize(State state, DateOnly today)
    {
        var draft = new CaseImportDraft();
        ApplyCaseValues(draft, state.CaseValues, today);

        // Child slots come first, then parents, then the rest, so the child's address key is known
        // before household members look for it; OrderBy is stable, so document order holds within
        // a group.
        List<Slot> ordered = state.Slots
            .Where(s => s.HasPersonData || s.RoleText is not null)
            .OrderBy(s => s.Section switch { ImportSection.None or ImportSection.Child => 0, ImportSection.Parents => 1, _ => 2 })
            .ToList();

        Guid? childAddress = null;
        foreach (Slot slot in ordered)
        {
            foreach (CaseImportPersonDraft person in BuildPersons(slot, draft, today))
            {
                // Only the first child address found becomes the shared household address.
                if (person.Role == ParticipantRole.Child && person.AddressKey is { } gemeinsam)
                {
                    childAddress ??= gemeinsam;
                }

                // Columns inside a household block without their own address share the child's one. Explicit
                // addresses (own address, unknown, structured) always win.
                if (person is { AddressKey: null, OwnAddress: null, AddressUnknown: false, RawAddress: null }
                    && slot.InHousehold is true && slot.Section is not ImportSection.Child and not ImportSection.None
                    && childAddress is { } shared)
                {
                    person.AddressKey = shared;
                    person.IsHouseholdMember = true;
                }
                else if (person.AddressKey is null && person.OwnAddress is null && !person.AddressUnknown && person.RawAddress is null)
                {
                    // Without its own address a person in the child block belongs to the child's household unless
                    // the block is marked as outside of it.
                    person.IsHouseholdMember = slot.Section is ImportSection.Child or ImportSection.None && slot.InHousehold != false;
                }

                Merge(draft, person);
            }
        }

        // Table-only sources have no title block; enough recognized columns with names is the best signal we have.
        draft.RecognizedCoverSheet = state.SawSection
            || (draft.PrimaryChild is not null && state.RecognizedRows >= 4);
        if (!draft.RecognizedCoverSheet)
        {
            draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.NoCoverSheetLayout));
        }

        // An explicit alias from the sheet is kept; a suggestion is only made when none was read.
        if (string.IsNullOrWhiteSpace(draft.Alias))
        {
            draft.Alias = CaseImportQuestions.SuggestAlias(draft);
        }

        return draft;
    }

    internal static void ApplyCaseValues(CaseImportDraft draft, IEnumerable<(ImportField Field, string Label, string Value)> values, DateOnly today)
    {
        foreach ((ImportField field, string label, string raw) in values)
        {
            // Values that clean to null are skipped; for most fields the first non-empty value
            // wins through ??=.
            string? value = CaseImportText.Clean(raw);
            if (value is null)
            {
                continue;
            }

            switch (field)
            {
                case ImportField.CurrentTask:
                    draft.Measure ??= new CaseImportMeasureDraft { Name = value };
                    draft.Measure.LegalBasis ??= CaseImportHelpTypes.ExtractLegalBasis(value);
                    if (draft.HelpType is null)
                    {
                        draft.HelpType = CaseImportHelpTypes.Detect(value);
                    }

                    break;
                case ImportField.HelpType:
                    // An unknown help type name is kept verbatim as a custom type under
                    // HelpType.Other; a later HelpType value overwrites an earlier one.
                    if (CaseImportHelpTypes.FromName(value) is { } specific)
                    {
                        draft.HelpType = specific;
                    }
                    else
                    {
                        draft.HelpType = HelpType.Other;
                        draft.CustomHelpType = value;
                    }

                    break;
                case ImportField.LegalBasis:
                    draft.Measure ??= new CaseImportMeasureDraft { Name = value };
                    // A LegalBasis row overwrites a legal basis derived from the task, falling
                    // back to the raw text when nothing can be extracted.
                    draft.Measure.LegalBasis = CaseImportHelpTypes.ExtractLegalBasis(value) ?? value;
                    if (draft.HelpType is null)
                    {
                        draft.HelpType = CaseImportHelpTypes.Detect(value);
                    }

                    break;
                case ImportField.StartDate:
                    draft.StartDate ??= CaseImportText.ParseDate(value, today);
                    break;
                case ImportField.FileNumber:
                    draft.FileNumber ??= value;
                    break;
                case ImportField.Caseworker:
                    ApplyCaseworker(draft, label, value);
                    break;
                case ImportField.Authority:
                    draft.ResponsibleAuthority ??= value;
                    break;
                case ImportField.DocumentDate:
                    draft.DocumentDate ??= CaseImportText.ParseDate(value, today);
                    break;
                case ImportField.Alias:
                    // The alias is capped at 120 characters.
                    draft.Alias ??= value.Length <= 120 ? value : value[..120];
                    break;
            }
        }
    }

    private static void ApplyCaseworker(CaseImportDraft draft, string label, string value)
    {
        // "Sozialarbeiterin Erika Beispiel Tel.: 01234 567 890-12 e.beispiel@amt.example" is one line.
        List<string> contacts = CaseImportText.ParsePhones(value).Concat(CaseImportText.ParseEmails(value)).ToList();
        string name = value;
        foreach (string contact in contacts)
        {
            // Phones and e-mails are cut out of the text so that what remains is the name.
            name = name.Replace(contact, string.Empty, StringComparison.Ordinal);
        }

        name = CaseImportText.SingleLine(name.Replace("Tel.", string.Empty).Replace("Tel:", string.Empty));
        if (name.Length > 0)
        {
            draft.CaseworkerName ??= name;
        }

        if (contacts.Count > 0)
        {
            draft.CaseworkerContact ??= string.Join(", ", contacts);
        }

        string key = CaseImportText.Key(label);
        // A label like "Jugendamt …" or "ASD" names the authority itself, used only when no
        // authority field was given.
        if (key.StartsWith("jugendamt", StringComparison.Ordinal) || key == "asd")
        {
            draft.ResponsibleAuthority ??= CaseImportText.SingleLine(label);
        }
    }

    private static IEnumerable<CaseImportPersonDraft> BuildPersons(Slot slot, CaseImportDraft draft, DateOnly today)
    {
        CaseImportRoleMatch role = slot.Role ?? DefaultRole(slot);
        string? rawName = slot.First(ImportField.Name);
        string? given = slot.First(ImportField.GivenName);
        string? family = slot.First(ImportField.FamilyName);
        if (rawName is null && (given is not null || family is not null))
        {
            // Separate given/family columns form the name when no full-name column exists.
            rawName = CaseImportText.SingleLine(given + " " + family);
        }

        string? organization = CaseImportText.Clean(slot.First(ImportField.Organization));
        bool organizationRole = CaseImportRoles.IsOrganizationRole(role.Role);

        var names = new List<CaseImportParsedName>();
        if (CaseImportText.Clean(rawName) is { } full)
        {
            // The full name is split into agency and contact for organization roles, or when it
            // looks like an organization and the role is neither a relative, child nor
            // professional.
            if (organizationRole || (CaseImportText.LooksLikeOrganization(full) && !PersonRoles.IsRelative(role.Role) && role.Role is not (ParticipantRole.Child or ParticipantRole.ServiceProvider or ParticipantRole.TherapeuticService)))
            {
                (string agency, string? contact) = CaseImportText.SplitOrganization(full);
                if (contact is not null)
                {
                    names.Add(CaseImportText.ParseName(contact));
                    organization ??= agency;
                }
                else if (organizationRole || CaseImportText.LooksLikeOrganization(full))
                {
                    names.Add(new CaseImportParsedName(full, null, null, PersonGender.Unspecified));
                    organization ??= full;
                }
            }
            else
            {
                names.AddRange(CaseImportText.ParseNames(full));
                // A person row with explicit first/last columns keeps those over splitting on commas.
                if (given is not null && family is not null && names.Count == 1)
                {
                    // With exactly one parsed name, explicit given and family columns replace the
                    // split parts, keeping the display name and gender.
                    names[0] = new CaseImportParsedName(names[0].DisplayName, CaseImportText.Clean(given), CaseImportText.Clean(family), names[0].Gender);
                }
            }
        }

        if (names.Count == 0)
        {
            if (organization is not null)
            {
                names.Add(new CaseImportParsedName(organization, null, null, PersonGender.Unspecified));
            }
            else if (role.Role == ParticipantRole.Child && slot.HasPersonData)
            {
                // A child with data but no name still becomes a person with an empty display name,
                // so its details are not lost.
                names.Add(new CaseImportParsedName(string.Empty, null, null, PersonGender.Unspecified));
            }
            else
            {
                // A slot without name, organization or child data yields no person.
                yield break;
            }
        }

        foreach (CaseImportParsedName parsed in names)
        {
            var person = new CaseImportPersonDraft
            {
                DisplayName = parsed.DisplayName,
                GivenName = parsed.GivenName,
                FamilyName = parsed.FamilyName,
                Role = role.Role,
                RoleText = slot.RoleText,
                Lineage = role.Lineage != FamilyLineage.Unspecified ? role.Lineage : PersonRoles.SupportsLineage(role.Role) ? CaseImportRoles.ParseLineage(slot.First(ImportField.Lineage)) : FamilyLineage.Unspecified,
                Organization = organization,
                BirthPlace = CaseImportText.Clean(slot.First(ImportField.BirthPlace)),
                Nationality = CaseImportText.Clean(slot.First(ImportField.Nationality)),
                HealthInsurance = CaseImportText.Clean(slot.First(ImportField.HealthInsurance)),
                ChildBenefitNumber = CaseImportText.Clean(slot.First(ImportField.ChildBenefitNumber)),
                Note = CaseImportText.Clean(slot.First(ImportField.Note)),
            };
            // An unrecognized role text goes into the note instead of the role, joined with any
            // existing note by " – ".
            if (slot.Role is null && slot.RoleText is not null)
            {
                // The raw label would look like a relationship to the caseworker; the note keeps it plus the remark.
                person.Note = string.Join(" – ", new[] { slot.RoleText, person.Note }.Where(s => !string.IsNullOrWhiteSpace(s)));
            }

            PersonGender gender = CaseImportText.ParseGender(slot.First(ImportField.Gender));
            if (gender == PersonGender.Unspecified)
            {
                gender = parsed.Gender;
            }

            // The role's gender is only used when a single person came from the row; with several
            // names it may not fit all.
            if (gender == PersonGender.Unspecified && names.Count == 1)
            {
                gender = role.Gender;
            }

            person.Gender = gender;
            person.MaritalStatus = CaseImportText.ParseMaritalStatus(slot.First(ImportField.MaritalStatus)) ?? MaritalStatus.Unknown;

            DateOnly? birth = CaseImportText.ParseDate(slot.First(ImportField.BirthDate), today);
            // Birth dates after today or before 1900 produce a warning and are dropped.
            if (birth is { } born && (born > today || born.Year < 1900))
            {
                draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.DateImplausible, slot.First(ImportField.BirthDate), person.Key));
                birth = null;
            }

            person.BirthDate = birth;
            DateOnly? death = CaseImportText.ParseDate(slot.First(ImportField.DeathDate), today);
            // A death date after today or before the birth date is dropped with a warning; a death
            // date is not checked when the birth date is missing.
            if (death is { } died && (died > today || birth is { } bornOn && died < bornOn))
            {
                draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.DateImplausible, slot.First(ImportField.DeathDate), person.Key));
                death = null;
            }

            person.DeathDate = death;
            // A person counts as a child by role or by being under 18 on today.
            person.IsChild = role.Role == ParticipantRole.Child || (birth is { } b && Age(b, today) < 18);

            ApplyAddress(draft, person, slot.First(ImportField.Address), organizationRole);

            AddPhones(person, slot, ImportField.PhoneLandline, PhoneLabel.Private);
            AddPhones(person, slot, ImportField.PhoneMobile, PhoneLabel.Mobile);
            AddPhones(person, slot, ImportField.PhoneWorkLandline, PhoneLabel.Work);
            AddPhones(person, slot, ImportField.PhoneWorkMobile, PhoneLabel.WorkMobile);
            AddEmails(person, slot, ImportField.EmailPrivate, EmailLabel.Private);
            AddEmails(person, slot, ImportField.EmailWork, EmailLabel.Work);

            yield return person;
        }
    }

    internal static void ApplyAddress(CaseImportDraft draft, CaseImportPersonDraft person, string? raw, bool organization)
    {
        CaseImportParsedAddress parsed = CaseImportText.ParseAddress(raw);
        // An address marked unknown takes the person out of the household and stores no address.
        if (parsed.IsUnknown)
        {
            person.AddressUnknown = true;
            person.IsHouseholdMember = false;
            return;
        }

        if (!parsed.HasValue)
        {
            return;
        }

        person.RawAddress = parsed.Raw;
        // An address that cannot be structured stays as raw text with a warning, and the person is
        // not treated as a household member.
        if (parsed.Structured is null)
        {
            draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.AddressNotStructured, parsed.Raw, person.Key));
            person.IsHouseholdMember = false;
            return;
        }

        // An organization's office is its own site, not the household the case is about.
        if (organization)
        {
            person.OwnAddress = parsed.Structured;
            person.IsHouseholdMember = false;
            return;
        }

        // Equal structured addresses share one key, which is how household members are tied
        // together.
        person.AddressKey = draft.AddOrFindAddress(parsed.Structured).Key;
        person.IsHouseholdMember = true;
    }

    private static void AddPhones(CaseImportPersonDraft person, Slot slot, ImportField field, PhoneLabel label)
    {
        if (!slot.Values.TryGetValue(field, out List<string>? values))
        {
            return;
        }

        foreach (string value in values)
        {
            foreach (string? number in CaseImportText.ParsePhones(value))
            {
                // Numbers are compared by digits only, so "0123 45" and "0123-45" count as one
                // phone; the first label wins.
                if (person.Phones.Any(p => CaseImportText.Digits(p.Number) == CaseImportText.Digits(number)))
                {
                    continue;
                }

                person.Phones.Add(new CaseImportPhoneDraft { Label = label, Number = number });
            }
        }
    }

    private static void AddEmails(CaseImportPersonDraft person, Slot slot, ImportField field, EmailLabel label)
    {
        if (!slot.Values.TryGetValue(field, out List<string>? values))
        {
            return;
        }

        foreach (string value in values)
        {
            foreach (string address in CaseImportText.ParseEmails(value))
            {
                if (person.Emails.Any(e => string.Equals(e.Address, address, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                person.Emails.Add(new CaseImportEmailDraft { Label = label, Address = address });
            }
        }
    }

    /// <summary>What a bare row (no relationship role next to the name) means, judged by its position.</summary>
    private static CaseImportRoleMatch DefaultRole(Slot slot) => slot.Section switch
    {
        // In the child block "Personen, die im Haushalt leben" / "im Haushalt lebende Schüler" are its members.
        ImportSection.None or ImportSection.Child => new CaseImportRoleMatch(ParticipantRole.Child, PersonGender.Unspecified, FamilyLineage.Unspecified, true),
        ImportSection.Siblings => new CaseImportRoleMatch(ParticipantRole.Sibling, PersonGender.Unspecified, FamilyLineage.Unspecified, false),
        ImportSection.Parents => new CaseImportRoleMatch(ParticipantRole.ReferencePerson, PersonGender.Unspecified, FamilyLineage.Unspecified, false),
        _ => new CaseImportRoleMatch(ParticipantRole.OtherNetworkPartner, PersonGender.Unspecified, FamilyLineage.Unspecified, false),
    };

    internal static int Age(DateOnly birth, DateOnly today)
    {
        int years = today.Year - birth.Year;
        // One year less when the birthday has not yet come this year; born 2015-06-28, on
        // 2026-06-27 the age is 10, on 2026-06-28 it is 11. A 29 February birth counts from 28
        // February in common years.
        if (today < birth.AddYears(years))
        {
            years--;
        }

        return years;
    }

    /// <summary>
    /// Two sources may describe the same child twice (a long sheet and the short sheet of the same deployment).
    /// Persons with the same name and no conflicting role merge their gaps; anything diverging stays for the
    /// review dialog.
    /// </summary>
    internal static void Merge(CaseImportDraft draft, CaseImportPersonDraft person)
    {
        string key = CaseImportText.Key(person.DisplayName);
        // Keys shorter than three characters never merge, so empty or initials-only names stay
        // separate persons.
        CaseImportPersonDraft? existing = key.Length < 3 ? null : draft.Persons.FirstOrDefault(p =>
            CaseImportText.Key(p.DisplayName) == key
            && (p.Role == person.Role || p.BirthDate is null || person.BirthDate is null
                || (p.BirthDate == person.BirthDate)));
        if (existing is null)
        {
            draft.Persons.Add(person);
            return;
        }

        // Merging only fills gaps; values already on the existing person are never overwritten.
        existing.GivenName ??= person.GivenName;
        existing.FamilyName ??= person.FamilyName;
        if (existing.Gender == PersonGender.Unspecified)
        {
            existing.Gender = person.Gender;
        }

        if (existing.Lineage == FamilyLineage.Unspecified)
        {
            existing.Lineage = person.Lineage;
        }

        existing.BirthDate ??= person.BirthDate;
        existing.DeathDate ??= person.DeathDate;
        existing.BirthPlace ??= person.BirthPlace;
        existing.Nationality ??= person.Nationality;
        if (existing.MaritalStatus == MaritalStatus.Unknown)
        {
            existing.MaritalStatus = person.MaritalStatus;
        }

        existing.HealthInsurance ??= person.HealthInsurance;
        existing.ChildBenefitNumber ??= person.ChildBenefitNumber;
        existing.Organization ??= person.Organization;
        // Address data moves over only when the existing person has no keyed or own address,
        // together with its household flag.
        if (existing.AddressKey is null && existing.OwnAddress is null)
        {
            existing.AddressKey = person.AddressKey;
            existing.OwnAddress = person.OwnAddress;
            existing.RawAddress ??= person.RawAddress;
            existing.IsHouseholdMember = person.IsHouseholdMember;
        }

        existing.Note ??= person.Note;
        existing.AddressCandidates ??= person.AddressCandidates;
        foreach (CaseImportPhoneDraft phone in person.Phones)
        {
            if (!existing.Phones.Any(p => CaseImportText.Digits(p.Number) == CaseImportText.Digits(phone.Number)))
            {
                existing.Phones.Add(phone);
            }
        }

        foreach (CaseImportEmailDraft email in person.Emails)
        {
            if (!existing.Emails.Any(e => string.Equals(e.Address, email.Address, StringComparison.OrdinalIgnoreCase)))
            {
                existing.Emails.Add(email);
            }
        }
    }

    private sealed class Slot
    {
        public Dictionary<ImportField, List<string>> Values { get; } = new();

        public ImportSection Section { get; init; }

        public bool? InHousehold { get; init; }

        public CaseImportRoleMatch? Role { get; set; }

        public string? RoleText { get; set; }

        public void Add(ImportField field, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            if (!Values.TryGetValue(field, out List<string>? list))
            {
                Values[field] = list = new List<string>();
            }

            list.Add(value);
        }

        public string? First(ImportField field)
            => Values.TryGetValue(field, out List<string>? list) ? list.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) : null;

        /// <summary>
        /// Role and case fields do not count as person data, so a row holding only a role is not
        /// mistaken for a described person.
        /// </summary>
        public bool HasPersonData => Values.Keys.Any(k => !CaseImportLabels.IsCaseField(k) && k != ImportField.Role);
    }

    private sealed class State
    {
        public Dictionary<int, Slot> Columns { get; } = new();

        public Dictionary<int, CaseImportRoleMatch> ColumnRoles { get; } = new();

        public List<Slot> Slots { get; } = new();

        public List<(ImportField Field, string Label, string Value)> CaseValues { get; } = new();

        public ImportSection Section { get; set; }

        public bool? InHousehold { get; set; }

        public bool SawSection { get; set; }

        public Dictionary<int, ImportField>? ListColumns { get; set; }

        public ImportField? PendingLabel { get; set; }

        public string? PendingLabelText { get; set; }

        public int RecognizedRows { get; set; }

        /// <summary>
        /// Entering a section drops the column slots, column roles, list header and pending label
        /// of the previous block; slots already collected in Slots are kept.
        /// </summary>
        public void EnterSection(ImportSection section, bool? inHousehold)
        {
            Section = section;
            InHousehold = inHousehold;
            SawSection = true;
            Columns.Clear();
            ColumnRoles.Clear();
            ListColumns = null;
            PendingLabel = null;
        }

        public Slot ColumnSlot(int column)
        {
            if (Section == ImportSection.None)
            {
                // Values before any heading are taken as the child's, in its household.
                EnterSection(ImportSection.Child, true);
            }

            if (Columns.TryGetValue(column, out Slot? slot))
            {
                return slot;
            }

            slot = new Slot { Section = Section, InHousehold = InHousehold };
            // An explicit column role wins; in a parents block without one, column 1 defaults to
            // mother and column 2 to father, further columns stay without a role.
            if (ColumnRoles.TryGetValue(column, out CaseImportRoleMatch? role) && role is not null)
            {
                slot.Role = role;
            }
            else if (Section == ImportSection.Parents)
            {
                slot.Role = column switch
                {
                    1 => CaseImportRoles.Match("Mutter"),
                    2 => CaseImportRoles.Match("Vater"),
                    _ => null,
                };
            }

            Columns[column] = slot;
            Slots.Add(slot);
            return slot;
        }
    }
}
