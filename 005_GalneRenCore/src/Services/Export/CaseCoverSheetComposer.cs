using System.Globalization;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Casework;

namespace GalneRen.Core.Services.Export;

public static class CaseCoverSheetComposer
{
    /// <summary>
    /// Written both to DocumentModel.DocumentTypeId and to its metadata, so both carry the same
    /// value.
    /// </summary>
    public const string DocumentTypeId = "case-cover-sheet";

    /// <summary>
    /// Two-digit day and month and a four-digit year, dot-separated; always formatted with the
    /// invariant culture, so the UI language does not change it.
    /// </summary>
    private const string DateFormat = "dd.MM.yyyy";

    /// <summary>
    /// Classifies people, derives names, and fills each field through local helpers that check the
    /// cleanup flags. Pseudonymizing is handled in two passes: first fields are blanked or
    /// shortened here, then the whole sheet goes through Redact.
    /// </summary>
    public static CaseCoverSheet Collect(
        CaseCoverSheetSource source,
        CaseCoverSheetOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(source);

        // Null options and null Cleanup fall back to defaults, so every later flag check is safe
        // to read.
        options ??= new CaseCoverSheetOptions();
        var cleanup = options.Cleanup ?? ExportCleanupOptions.None;
        var pseudonymized = cleanup.PseudonymizeNames;
        var @case = source.Case;
        // ToDictionary throws on duplicate household ids.
        var households = source.Households.ToDictionary(h => h.Id);

        // This order decides every list's row order and the numbering of pseudonyms in BuildNames.
        var active = source.Persons.Where(p => p.IsActive).OrderBy(p => p.SortOrder)
            .ThenBy(p => p.DisplayName, StringComparer.CurrentCulture).ToList();

        var ids = options.ChildIds;
        // A non-empty ChildIds list picks the young persons outright, and ids of inactive or
        // unknown people are ignored. A null or empty list falls back to the child role from
        // FamilyMapLayout.
        var young = ids is { Count: > 0 }
            ? active.Where(p => ids.Contains(p.Id)).ToList()
            : active.Where(p => FamilyMapLayout.MapRole(p) == ParticipantRole.Child).ToList();

        var youngIds = young.Select(p => p.Id).ToHashSet();

        var persons = active.Where(p => !youngIds.Contains(p.Id)).ToList();
        // The first mother in sort order wins; any further mothers land in rest.
        var mother = persons.FirstOrDefault(p => PersonRoles.Has(p, ParticipantRole.Mother));
        // Excluding the mother's reference keeps one person flagged with both roles from filling
        // both columns.
        var father = persons.FirstOrDefault(p =>
            PersonRoles.Has(p, ParticipantRole.Father) && !ReferenceEquals(p, mother));

        var rest = persons.Where(p => !ReferenceEquals(p, mother) && !ReferenceEquals(p, father)).ToList();

        // Households that at least one young person belongs to; only these count as "the child's
        // household".
        var childHouseholds = young
            .Where(p => p.IsHouseholdMember && p.HouseholdId.HasValue).Select(p => p.HouseholdId!.Value).ToHashSet();

        bool InChildHousehold(Person p) =>
            p.IsHouseholdMember && p.HouseholdId is { } id && childHouseholds.Contains(id);

        // Siblings and half-siblings get their own list only when they live outside every child's
        // household; siblings inside one stay in rest and end up in inHousehold.
        var siblingsOutside = rest.Where(p =>
        {
            var kind = FamilyMapLayout.MapRole(p);
            return kind is ParticipantRole.Sibling or ParticipantRole.HalfSibling && !InChildHousehold(p);
        }).ToList();

        rest = rest.Except(siblingsOutside).ToList();

        var inHousehold = rest.Where(InChildHousehold).ToList();
        var outsideHousehold = rest.Except(inHousehold).ToList();

        // Filled for every active person, so the names[p.Id] lookups below cannot miss.
        var names = BuildNames(source.Persons, active, young, cleanup);

        string? Phone(Person p, PhoneLabel label) =>
            cleanup.RemovePhone || pseudonymized ? string.Empty : PhoneNumbers(source, p, label);

        string? WorkEmail(Person p) => cleanup.RemoveEmail || pseudonymized ? string.Empty : WorkMail(source, p);

        string? Address(Person p) => cleanup.RemoveAddress ? string.Empty :
            pseudonymized ? ResolveCity(p, households) : ResolveAddress(p, households);

        string? BirthDate(DateOnly? date) => cleanup.RemoveBirthDate ? string.Empty :
            pseudonymized ? FormatYear(date) : FormatDate(date);

        string Date(Person p) => BirthDate(p.BirthDate) ?? string.Empty;

        // Blanks identifying fields such as birth place, health insurance and child benefit number
        // whenever the sheet is pseudonymized.
        string? Safeguard(string? value) => pseudonymized ? string.Empty : Text(value);

        // Worked out once and shared by every young person.
        var task = CurrentTask(@case, source.Measures);

        var youngPersons = young.Select(p => new CaseCoverSheetYoungPerson(
            names[p.Id],
            Date(p),
            Safeguard(p.BirthPlace),
            p.Gender == PersonGender.Unspecified ? string.Empty : PersonRoles.GenderLabel(p.Gender),
            Address(p),
            Phone(p, PhoneLabel.Mobile),
            Text(p.Nationality),
            Safeguard(p.HealthInsurance),
            Safeguard(p.ChildBenefitNumber),
            task)
        {
            PersonId = p.Id
        }).ToList();

        // A missing mother or father yields CaseCoverSheetParent.Empty instead of null, so the
        // parents table always has both columns.
        CaseCoverSheetParent Parent(Person? p) => p is null ? CaseCoverSheetParent.Empty : new(
            names[p.Id],
            Date(p),
            BirthDate(p.DeathDate),
            Address(p),
            PersonRoles.MaritalStatusLabel(p.MaritalStatus),
            Text(p.Nationality),
            Phone(p, PhoneLabel.Private),
            Phone(p, PhoneLabel.Mobile),
            Safeguard(p.HealthInsurance))
        {
            PersonId = p.Id
        };

        CaseCoverSheetParticipant Participant(Person p) => new(
            KindLabel(p),
            names[p.Id],
            Date(p),
            Address(p),
            Phone(p, PhoneLabel.Private),
            Phone(p, PhoneLabel.Mobile),
            Phone(p, PhoneLabel.Work),
            Phone(p, PhoneLabel.WorkMobile),
            WorkEmail(p))
        {
            PersonId = p.Id
        };

        var sheet = new CaseCoverSheet(
            YouthOffice: cleanup.PseudonymizeNames || string.IsNullOrWhiteSpace(@case.CaseworkerName)
                ? Text(@case.ResponsibleAuthority)
                : @case.CaseworkerName.Trim(),
            Place: Text(source.Settings?.InvoiceAddress?.City),
            Date: options.Date ?? source.Today,
            FileNumber: cleanup.PseudonymizeNames ? string.Empty : Text(@case.FileNumber),
            YoungPersons: youngPersons,
            Mother: Parent(mother),
            Father: Parent(father),
            SiblingsOutsideHousehold: siblingsOutside.Select(Participant).ToList(),
            OthersInHousehold: inHousehold.Select(Participant).ToList(),
            OthersOutsideHousehold: outsideHousehold.Select(Participant).ToList())
        {
            Pseudonymized = pseudonymized
        };

        // The redactor is built from all people, inactive ones included, so their names are masked
        // too.
        return pseudonymized ? Redact(sheet, BuildRedactor(source.Persons, active, names)) : sheet;
    }

    /// <summary>
    /// The name a pseudonymized sheet is filed under. It may contain neither a name nor a
    /// case reference, or it would file the very thing it removed.
    /// </summary>
    public static string PseudonymizedFileNameTemplate() =>
        FileNameBuilder.Sanitize(CaseCoverSheetLabels.Get("CS_Title")) + "_{Date}";

    /// <summary>
    /// Masks every person's visible spelling, not only the people on the sheet. A household
    /// writes about other people, who must not show through a field someone forgot to clean.
    /// </summary>
    private static NameRedactor BuildRedactor(
        IReadOnlyList<Person> all,
        IReadOnlyList<Person> active,
        IReadOnlyDictionary<Guid, string> names)
    {
        // Starting at the active count numbers inactive people after the active ones: with three
        // active people, the first inactive one gets 4.
        var other = active.Count;
        var entries = new List<KeyValuePair<Person, string>>();
        // names holds only active ids, so the second part adds exactly the inactive people, each
        // with a numbered placeholder.
        foreach (var person in active.Concat(all.Where(p => !names.ContainsKey(p.Id))))
        {
            entries.Add(new KeyValuePair<Person, string>(
                person, names.TryGetValue(person.Id, out var name) ? name : CoreStrings.Format("CS_PersonFormat", ++other)));
        }

        return NameRedactor.ForPeople(entries, CoreStrings.Get("CS_NameRedacted"));
    }

    /// <summary>
    /// Only free-text fields pass through the redactor; names, kind labels, birth dates and gender
    /// are left as built.
    /// </summary>
    private static CaseCoverSheet Redact(CaseCoverSheet sheet, NameRedactor r) => sheet with
    {
        YouthOffice = r.Apply(sheet.YouthOffice),
        Place = r.Apply(sheet.Place),
        FileNumber = r.Apply(sheet.FileNumber),
        YoungPersons = sheet.YoungPersons.Select(y => y with
        {
            BirthPlace = r.Apply(y.BirthPlace),
            Address = r.Apply(y.Address),
            MobileNumber = r.Apply(y.MobileNumber),
            Nationality = r.Apply(y.Nationality),
            HealthInsurance = r.Apply(y.HealthInsurance),
            ChildBenefitNumber = r.Apply(y.ChildBenefitNumber),
            CurrentTask = r.Apply(y.CurrentTask)
        }).ToList(),
        Mother = Redact(sheet.Mother, r),
        Father = Redact(sheet.Father, r),
        SiblingsOutsideHousehold = sheet.SiblingsOutsideHousehold.Select(p => Redact(p, r)).ToList(),
        OthersInHousehold = sheet.OthersInHousehold.Select(p => Redact(p, r)).ToList(),
        OthersOutsideHousehold = sheet.OthersOutsideHousehold.Select(p => Redact(p, r)).ToList()
    };

    /// <summary>
    /// Name, dates and marital status are left as built.
    /// </summary>
    private static CaseCoverSheetParent Redact(CaseCoverSheetParent p, NameRedactor r) => p with
    {
        Address = r.Apply(p.Address),
        Nationality = r.Apply(p.Nationality),
        Landline = r.Apply(p.Landline),
        Mobile = r.Apply(p.Mobile),
        HealthInsurance = r.Apply(p.HealthInsurance)
    };

    private static CaseCoverSheetParticipant Redact(CaseCoverSheetParticipant p, NameRedactor r) => p with
    {
        Address = r.Apply(p.Address),
        LandlinePrivate = r.Apply(p.LandlinePrivate),
        MobilePrivate = r.Apply(p.MobilePrivate),
        LandlineWork = r.Apply(p.LandlineWork),
        MobileWork = r.Apply(p.MobileWork),
        MailWork = r.Apply(p.MailWork)
    };

    /// <summary>
    /// Puts <paramref name="source"/> into the standard document form, so it can be saved and
    /// exported like any other document of the workspace.
    /// </summary>
    public static DocumentModel Compose(
        CaseCoverSheetSource source,
        CaseCoverSheetOptions? options = null)
    {
        // Collect checks as well, but checking here stops before source.Settings and source.Case
        // are read.
        ArgumentNullException.ThrowIfNull(source);

        var sheet = Collect(source, options);
        var model = ToDocument(sheet);

        if (source.Settings is { } settings)
        {
            // Branding is only set when a provider name or address exists; a contact alone does
            // not create it.
            if (!string.IsNullOrWhiteSpace(settings.ProviderName) || !string.IsNullOrWhiteSpace(settings.ProviderAddress))
            {
                model.Branding = new DocumentBranding
                {
                    OrganizationName = settings.ProviderName,
                    Address = settings.ProviderAddress,
                    Contact = settings.ProviderContact
                };
            }

            // Set whenever settings exist, even if these values are blank.
            model.Metadata.Author = settings.ProfessionalName;
            model.Metadata.OrganizationId = settings.ProviderName;
        }

        // The alias is dropped from pseudonymized documents, so metadata cannot reveal the case.
        model.Metadata.CaseAlias = sheet.Pseudonymized ? null : source.Case.Alias;
        return model;
    }

    /// <summary>
    /// The coversheet as a document.
    /// </summary>
    public static DocumentModel ToDocument(CaseCoverSheet sheet)
    {
        ArgumentNullException.ThrowIfNull(sheet);

        // The order must match CaseCoverSheetLabels.ParentRows, which reads these values by index.
        static string?[] ParentValues(CaseCoverSheetParent p) =>
            new string?[] { p.Name, p.BirthDate, p.DeathDate, p.Address, p.MaritalStatus, p.Nationality, p.Landline, p.Mobile, p.HealthInsurance };

        var model = new DocumentModel
        {
            DocumentTypeId = DocumentTypeId,
            Title = Label("CS_Title"),
            Date = sheet.Date,
            Status = DocumentStatusLevel.Final,
            Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
            Watermark = sheet.Pseudonymized ? WatermarkKind.Pseudonymized : WatermarkKind.None,
            Data = sheet
        };

        // A fresh id on every call, so converting the same sheet twice gives two different
        // documents.
        model.Metadata.TechnicalDocumentId = Guid.NewGuid().ToString();
        // A blank file number, as on pseudonymized sheets, becomes null instead of an empty
        // reference.
        model.Metadata.CaseReference = string.IsNullOrWhiteSpace(sheet.FileNumber) ? null : sheet.FileNumber;
        model.Metadata.DocumentTypeId = DocumentTypeId;
        model.Metadata.DocumentTypeLabel = model.Title;
        model.Metadata.DocumentDate = sheet.Date;
        model.Metadata.Language = model.Language;

        var date = sheet.Date.ToString(DateFormat, CultureInfo.InvariantCulture);

        var context = new DocumentSection(string.Empty);
        context.Blocks.Add(new KeyValueBlock(new[]
        {
            new KeyValuePair<string, string?>(Label("CS_YouthOffice"), sheet.YouthOffice),
            new KeyValuePair<string, string?>(Label("CS_Date"), string.IsNullOrWhiteSpace(sheet.Place) ? date : CoreStrings.Format("CS_PlaceDateFormat", sheet.Place, date)),
            new KeyValuePair<string, string?>(Label("CS_FileNumber"), sheet.FileNumber)
        }));
        model.Sections.Add(context);

        // With no young persons, a single empty table is still emitted, so the form keeps its
        // young-person block.
        foreach (var young in sheet.YoungPersons.Count > 0 ? sheet.YoungPersons : new[] { new CaseCoverSheetYoungPerson(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) })
        {
            // YoungPersonRows is read by index into this array, so its keys must line up with
            // these ten values in this order.
            var values = new string?[] { young.Name, young.BirthDate, young.BirthPlace, young.Gender, young.Address, young.MobileNumber, young.Nationality, young.HealthInsurance, young.ChildBenefitNumber, young.CurrentTask };
            var section = new DocumentSection(string.Empty);
            section.Blocks.Add(new TableBlock(
                new[] { Label("CS_YoungPerson"), string.Empty },
                CaseCoverSheetLabels.YoungPersonRows.Select((key, i) => (IReadOnlyList<string?>)new[] { Label(key), values[i] }).ToList()));
            model.Sections.Add(section);
        }

        var mother = ParentValues(sheet.Mother);
        var father = ParentValues(sheet.Father);
        // Header row of the parents table: an empty corner cell, then the mother and father
        // columns.
        var parents = new List<IReadOnlyList<string?>> { new string?[] { string.Empty, Label("CS_Mother"), Label("CS_Father") } };
        parents.AddRange(CaseCoverSheetLabels.ParentRows.Select((key, i) => (IReadOnlyList<string?>)new[] { Label(key), mother[i], father[i] }));
        var parentSection = new DocumentSection(string.Empty);
        parentSection.Blocks.Add(new TableBlock(new[] { Label("CS_Parents"), string.Empty, string.Empty }, parents));
        model.Sections.Add(parentSection);

        // Each list takes a different subset of participant fields, and each subset must match its
        // column list in count and order.
        AddList(model, Label("CS_SiblingsOutside"), CaseCoverSheetLabels.SiblingColumns, sheet.SiblingsOutsideHousehold.Select(p =>
            (IReadOnlyList<string?>)new[] { p.Kind, p.Name, p.BirthDate, p.Address }));
        AddList(model, Label("CS_OthersInHousehold"), CaseCoverSheetLabels.InHouseholdColumns, sheet.OthersInHousehold.Select(p =>
            (IReadOnlyList<string?>)new[] { p.Kind, p.Name, p.BirthDate, p.MobilePrivate, p.MobileWork }));
        AddList(model, Label("CS_OthersOutside"), CaseCoverSheetLabels.OutsideColumns, sheet.OthersOutsideHousehold.Select(p =>
            (IReadOnlyList<string?>)new[] { p.Kind, p.Name, p.Address, p.LandlinePrivate, p.MobilePrivate, p.LandlineWork, p.MobileWork, p.MailWork }));

        return model;
    }

    /// <remarks>Catalogue key <paramref name="key"/>, resolved.</remarks>
    internal static string Label(string key) => CaseCoverSheetLabels.Get(key);

    /// <summary>
    /// Unlike the earlier sections, these carry a heading. An empty row list still adds the section
    /// with its header row.
    /// </summary>
    private static void AddList(
        DocumentModel model,
        string heading,
        IReadOnlyList<string> columns,
        IEnumerable<IReadOnlyList<string?>> rows)
    {
        var section = new DocumentSection(heading);
        section.Blocks.Add(new TableBlock(columns.Select(c => CaseCoverSheetLabels.Get(c)).ToList(), rows.ToList()));
        model.Sections.Add(section);
    }

    /// <summary>
    /// Siblings and half-siblings get gender-specific labels, and foster carers and service
    /// providers get fixed ones. Anything else, including a sibling with neither male nor female
    /// effective gender, falls back to PersonRoles.Label with the lineage.
    /// </summary>
    public static string KindLabel(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);

        var role = FamilyMapLayout.MapRole(person);
        var gender = PersonRoles.EffectiveGender(person);

        var label = role switch
        {
            ParticipantRole.Sibling => gender switch
            {
                PersonGender.Male => CoreStrings.Get("CS_Kind_Brother"),
                PersonGender.Female => CoreStrings.Get("CS_Kind_Sister"),
                _ => null
            },
            ParticipantRole.HalfSibling => gender switch
            {
                PersonGender.Male => CoreStrings.Get("CS_Kind_HalfBrother"),
                PersonGender.Female => CoreStrings.Get("CS_Kind_HalfSister"),
                _ => null
            },
            ParticipantRole.FosterCarer => CoreStrings.Get("CS_Kind_FosterCarer"),
            ParticipantRole.ServiceProvider => CoreStrings.Get("CS_Kind_ServiceProvider"),
            _ => null
        };

        if (label is null)
        {
            return PersonRoles.Label(role, person.Lineage);
        }

        // The lineage is added only for roles that support it and only when it is set.
        return PersonRoles.SupportsLineage(role) && person.Lineage != FamilyLineage.Unspecified
            ? CoreStrings.Format("Role_WithLineageFormat", label, PersonRoles.LineageLabel(person.Lineage))
            : label;
    }

    /// <summary>
    /// Tries sources in this order: the household address when the person is flagged to use it, the
    /// person's own primary address, the free-text address, then the household address even without
    /// the flag, then an empty string.
    /// </summary>
    public static string ResolveAddress(
        Person person,
        IReadOnlyDictionary<Guid, Household> households)
    {
        ArgumentNullException.ThrowIfNull(person);
        ArgumentNullException.ThrowIfNull(households);

        // A household is only used when the person is a member, has an id, and that id is in the
        // dictionary.
        var household = person.IsHouseholdMember && person.HouseholdId is { } id && households.TryGetValue(id, out var h)
            ? h
            : null;

        var householdAddress = household?.DefaultAddress is { } a && !a.IsEmpty ? a.ToSingleLine() : null;
        if (person.UseHouseholdAddress && householdAddress is not null)
        {
            return householdAddress;
        }

        var own = person.PrimaryAddress;
        if (own is not null && !own.IsEmpty)
        {
            return own.ToSingleLine();
        }

        return !string.IsNullOrWhiteSpace(person.Address) ? person.Address.Trim() : householdAddress ?? string.Empty;
    }

    /// <summary>
    /// Follows the same order as ResolveAddress but returns only the city.
    /// </summary>
    public static string ResolveCity(Person person, IReadOnlyDictionary<Guid, Household> households)
    {
        ArgumentNullException.ThrowIfNull(person);
        ArgumentNullException.ThrowIfNull(households);

        var household = person.IsHouseholdMember && person.HouseholdId is { } id && households.TryGetValue(id, out var h)
            ? h
            : null;

        var householdAddress = household?.DefaultAddress is { } a && !a.IsEmpty ? a : null;
        if (person.UseHouseholdAddress && householdAddress is not null)
        {
            return Text(householdAddress.City);
        }

        var own = person.PrimaryAddress;
        if (own is not null && !own.IsEmpty)
        {
            return Text(own.City);
        }

        // A free-text address has no separate city, so it yields an empty string; only when it is
        // blank does the household's city serve as a fallback.
        return string.IsNullOrWhiteSpace(person.Address) ? Text(householdAddress?.City) : string.Empty;
    }

    /// <summary>
    /// Active measures, by sort order and start date, are joined with "; ". Without any, a custom
    /// help type is used for HelpType.Other if one is filled in; otherwise the catalogue text
    /// "Help_" plus the help type.
    /// </summary>
    public static string CurrentTask(Case kase, IReadOnlyList<CaseMeasure> measures)
    {
        ArgumentNullException.ThrowIfNull(kase);

        var active = measures.Where(m => m.IsActive)
            .OrderBy(m => m.SortOrder).ThenBy(m => m.StartDate).ToList();

        if (active.Count > 0)
        {
            static string Line(CaseMeasure m)
            {
                var name = m.Name.Trim();
                var legal = m.LegalBasis?.Trim();

                // The legal basis is left out when the name already contains it in any casing;
                // with an empty name, it stands alone; otherwise both go through CS_TaskFormat.
                return string.IsNullOrEmpty(legal) || name.Contains(legal, StringComparison.OrdinalIgnoreCase)
                    ? name
                    : string.IsNullOrEmpty(name) ? legal : CoreStrings.Format("CS_TaskFormat", name, legal);
            }

            // Measures whose name and legal basis are both empty produce no entry and no stray
            // separator.
            return string.Join("; ", active.Select(Line).Where(s => s.Length > 0));
        }

        return kase.HelpType == HelpType.Other && !string.IsNullOrWhiteSpace(kase.CustomHelpType)
            ? kase.CustomHelpType.Trim()
            : CoreStrings.Get("Help_" + kase.HelpType);
    }

    /// <summary>
    /// Gives real names unless pseudonymizing. Otherwise it gives numbered placeholders, child
    /// numbers, or role labels, depending on PseudonymStyle. A network person's organization may
    /// take the place of any of these.
    /// </summary>
    private static Dictionary<Guid, string> BuildNames(
        IReadOnlyList<Person> all,
        IReadOnlyList<Person> active,
        IReadOnlyList<Person> young,
        ExportCleanupOptions cleanup)
    {
        var result = new Dictionary<Guid, string>();

        if (!cleanup.PseudonymizeNames)
        {
            foreach (var p in active)
            {
                result[p.Id] = RealName(p);
            }

            return result;
        }

        // Knows every person's name, so an organization field that spells one out can be told apart.
        var redactor = NameRedactor.ForPeople(all.Select(p => new KeyValuePair<Person, string>(p, string.Empty)), string.Empty);
        // Running counters shared across the loop, so numbering follows the loop order.
        int child = 0, other = 0;

        // Counts how many non-young people share each kind label, so only labels used more than
        // once get numbered.
        var roleCounts = active.Where(p => !young.Contains(p))
            .GroupBy(KindLabel).ToDictionary(g => g.Key, g => g.Count());
        var roleUsed = new Dictionary<string, int>();

        // Young persons come first, so in Numbered style children take the lowest numbers: two
        // children and three others become 1 to 5.
        foreach (var p in young.Concat(active.Where(p => !young.Contains(p))))
        {
            string name;
            if (cleanup.PseudonymStyle == PseudonymStyle.Numbered)
            {
                name = CoreStrings.Format("CS_PersonFormat", ++other);
            }
            else if (young.Contains(p))
            {
                name = CoreStrings.Format("VG_ChildFormat", ++child);
            }
            else
            {
                var label = KindLabel(p);
                // With two people labelled alike, the first becomes "label 1" and the second
                // "label 2"; a label used once stays bare.
                roleUsed[label] = roleUsed.TryGetValue(label, out var n) ? n + 1 : 1;
                name = roleCounts[label] > 1 ? $"{label} {roleUsed[label]}" : label;
            }

            // An organization is the one piece of a partner's detail a reader recognises the
            // person by, so it is kept — but only once it has been checked against the rest of
            // what is about to be removed. A name typed into it as well is not: a grandfather
            // listed as "Oma Karla" is still the grandfather.
            result[p.Id] = !string.IsNullOrWhiteSpace(p.Organization) &&
                           PersonRoles.IsNetwork(p) &&
                           !redactor.Matches(p.Organization)
                ? p.Organization.Trim()
                : name;
        }

        return result;
    }

    /// <summary>
    /// Uses DisplayName, or else given and family name joined. An organization is put in front, as
    /// "Org, Name", unless the name is empty, equals it, or already starts with it.
    /// </summary>
    private static string RealName(Person p)
    {
        var name = !string.IsNullOrWhiteSpace(p.DisplayName)
            ? p.DisplayName.Trim()
            : string.Join(" ", new[] { p.GivenName, p.FamilyName }
                .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));

        var organization = p.Organization?.Trim();
        if (string.IsNullOrEmpty(organization))
        {
            return name;
        }

        if (string.IsNullOrEmpty(name) || string.Equals(name, organization, StringComparison.CurrentCultureIgnoreCase))
        {
            return organization;
        }

        return name.StartsWith(organization, StringComparison.CurrentCultureIgnoreCase)
            ? name
            : organization + ", " + name;
    }

    /// <summary>
    /// Without any structured phone entries, the single Phone field counts as a mobile number only.
    /// Once entries exist, Phone is ignored, and matching numbers are listed primary first, then by
    /// sort order, comma-separated.
    /// </summary>
    private static string? PhoneNumbers(CaseCoverSheetSource source, Person p, PhoneLabel label)
    {
        var phones = source.Phones.TryGetValue(p.Id, out var list) ? list : Array.Empty<PhoneContact>();
        if (phones.Count == 0)
        {
            return label == PhoneLabel.Mobile && !string.IsNullOrWhiteSpace(p.Phone)
                ? p.Phone.Trim()
                : string.Empty;
        }

        return string.Join(", ", phones.Where(x => x.Label == label && !string.IsNullOrWhiteSpace(x.RawNumber))
            .OrderByDescending(x => x.IsPrimary).ThenBy(x => x.SortOrder).Select(x => x.RawNumber.Trim()));
    }

    /// <summary>
    /// Lists only work addresses, primary first, then by sort order; no matching entry gives an
    /// empty string.
    /// </summary>
    private static string? WorkMail(CaseCoverSheetSource source, Person p)
    {
        var emails = source.Emails.TryGetValue(p.Id, out var list) ? list : Array.Empty<EmailContact>();
        return string.Join(", ", emails.Where(x => x.Label == EmailLabel.Work && !string.IsNullOrWhiteSpace(x.Address))
            .OrderByDescending(x => x.IsPrimary).ThenBy(x => x.SortOrder).Select(x => x.Address.Trim()));
    }

    private static string FormatDate(DateOnly? date) =>
        date?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// Only the year, as used for pseudonymized birth and death dates.
    /// </summary>
    private static string FormatYear(DateOnly? date) =>
        date?.Year.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// Maps null to an empty string and trims.
    /// </summary>
    private static string Text(string? value) => value?.Trim() ?? string.Empty;
}
