namespace GalneRen.Core.Services.CaseImport;

using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

/// <summary>
/// One parsed table the mapper can read: every non-empty line of the scan, with blank
/// separator lines dropped. The mapper indexes into the table by content, never by
/// position, so it reads the same data as the wide table or the bullet-list layout the
/// C# scanner emitted. No header row is required; the role words (<c>allein erziehend</c>,
/// <c>Ansprechpartner:in</c>, …) identify the people.
/// </summary>
public sealed record CaseImportTable(IReadOnlyList<IReadOnlyList<string>> Rows);

/// <summary>A block produced by the local model, shortened to what the mapper reads.</summary>
public sealed record CaseImportBlock(
    CaseImportBlockKind Kind,
    string? Text,
    CaseImportTable? Table)
{
    /// <summary>
    /// Only Text is set; Table stays null for paragraph blocks.
    /// </summary>
    public static CaseImportBlock Paragraph(string text)
        => new(CaseImportBlockKind.Paragraph, text, null);

    /// <summary>
    /// Only Table is set; Text stays null for table blocks.
    /// </summary>
    public static CaseImportBlock FromTable(CaseImportTable table)
        => new(CaseImportBlockKind.Table, null, table);
}

public sealed class CaseImportPhoneDraft
{
    public PhoneLabel Label { get; set; }
    public string Number { get; set; } = string.Empty;
}

public sealed class CaseImportEmailDraft
{
    public EmailLabel Label { get; set; }
    public string Address { get; set; } = string.Empty;
}

public sealed class CaseImportAddressDraft
{
    /// <summary>
    /// Assigned once at construction and init-only, so AddressKey references stay valid while the
    /// draft's fields are edited.
    /// </summary>
    public Guid Key { get; init; } = Guid.NewGuid();
    public Address Address { get; set; } = new();

    /// <summary>Rendered single line, used by the UI to show which draft a person refers to.</summary>
    public string DisplayName { get; set; } = string.Empty;
}

public sealed class CaseImportMeasureDraft
{
    public string Name { get; set; } = string.Empty;
    public string? LegalBasis { get; set; }
}

/// <summary>
/// One row the user can include, edit or drop before anything is written. Kept separate from
/// <see cref="Person"/> so a half-read import with a missing name never becomes a real person.
/// </summary>
public sealed class CaseImportPersonDraft
{
    /// <summary>
    /// Warnings point at a person through this key, so it must stay stable for the draft's
    /// lifetime.
    /// </summary>
    public Guid Key { get; init; } = Guid.NewGuid();

    /// <summary>Off when the user dropped the row.</summary>
    public bool Include { get; set; } = true;

    public string? GivenName { get; set; }
    public string? FamilyName { get; set; }
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to OtherNetworkPartner, so a person whose role word was not recognized still lands
    /// in a valid role.
    /// </summary>
    public ParticipantRole Role { get; set; } = ParticipantRole.OtherNetworkPartner;

    /// <summary>The role's own word from the scan, kept so unclassified kinship stays reviewable in the names notice.</summary>
    public string? RoleText { get; set; }

    public FamilyLineage Lineage { get; set; }
    public PersonGender Gender { get; set; }

    /// <summary>The scan named this person as a child even where the role stayed unset (“Tochter”, “Sohn”).</summary>
    public bool IsChild { get; set; }

    public DateOnly? BirthDate { get; set; }
    public DateOnly? DeathDate { get; set; }
    public string? BirthPlace { get; set; }
    public string? Nationality { get; set; }
    public MaritalStatus MaritalStatus { get; set; }
    public string? HealthInsurance { get; set; }
    public string? ChildBenefitNumber { get; set; }
    public string? Organization { get; set; }

    /// <summary>Points at one of <see cref="CaseImportDraft.Addresses"/> by identity, so re-mapping re-resolves to the same select entry.</summary>
    public Guid? AddressKey { get; set; }

    public bool IsHouseholdMember { get; set; }

    /// <summary>Set when useful data clearly diverges from <see cref="AddressKey"/>; never overwrites it silently.</summary>
    public Address? OwnAddress { get; set; }

    /// <summary>The full raw cell text, kept next to a failed <see cref="OwnAddress"/> parse so the user always has something to correct.</summary>
    public string? RawAddress { get; set; }

    /// <summary>The scan's own statement that this person's address is unknown, kept apart from <see cref="AddressKey"/> so an unknown address never leaves the field looking unanswered.</summary>
    public bool AddressUnknown { get; set; }

    /// <summary>Cell text that did not read as an address on its own but still named one as a comma-separated tail ("Anna (Tochter), 12345 Rostock") — candidates the user confirms rather than the import deciding.</summary>
    internal IReadOnlyList<string>? AddressCandidates { get; set; }

    public bool AddressNeedsReview { get; set; }

    public List<CaseImportPhoneDraft> Phones { get; } = [];
    public List<CaseImportEmailDraft> Emails { get; } = [];

    /// <summary>Free text with no field of its own (a cell's "Notiz" tail, a bullet-list phrase nothing else captured).</summary>
    public string? Note { get; set; }

    /// <summary>Where this draft came from.</summary>
    public CaseImportOrigin Origin { get; set; }
}

/// <summary>
/// One thing the user should look at before committing. Never blocking: the Core's import
/// stays permissive, the UI decides whether to offer a review step.
/// </summary>
public sealed record CaseImportWarning(
    CaseImportWarningKind Kind,
    string? Detail = null,
    Guid? PersonKey = null)
{
    /// <summary>
    /// The resource key is built from the enum name, so renaming a CaseImportWarningKind member
    /// needs a matching resource entry; a null Detail is formatted as an empty string.
    /// </summary>
    public string Message => CoreStrings.Format($"CaseImport_Warn_{Kind}", Detail ?? string.Empty);
}

/// <summary>
/// The reviewable result of mapping a request sheet (or a Jugendamt cover sheet plus its
/// documents, once every part has been appended). Nothing here is persisted — commit happens
/// afterwards, in one place, so "Importieren" is the only write.
/// </summary>
public sealed class CaseImportDraft
{
    public List<CaseImportPersonDraft> Persons { get; } = [];
    public List<CaseImportAddressDraft> Addresses { get; } = [];
    public List<CaseImportWarning> Warnings { get; } = [];

    public string? Alias { get; set; }
    public string? FileNumber { get; set; }
    public HelpType? HelpType { get; set; }
    public string? CustomHelpType { get; set; }
    public DateOnly? StartDate { get; set; }
    public DateOnly? DocumentDate { get; set; }
    public string? CaseworkerName { get; set; }
    public string? CaseworkerContact { get; set; }
    public string? ResponsibleAuthority { get; set; }
    public string? KeyInformation { get; set; }
    public CaseImportMeasureDraft? Measure { get; set; }

    /// <summary>The sheet was recognized as a cover sheet.</summary>
    public bool RecognizedCoverSheet { get; set; }

    /// <summary>Set when the local model read the sheet; review metadata, not case content.</summary>
    public bool AiAssisted { get; set; }

    /// <summary>Model values that were not in the source text and were dropped.</summary>
    public int AiDiscardedValues { get; set; }

    /// <summary>The extracted text this draft was read from.</summary>
    public string? SourceText { get; set; }

    /// <summary>First included child in source order (role set, then bare role words); null when no child was named at all.</summary>
    public CaseImportPersonDraft? PrimaryChild
        => Persons.FirstOrDefault(p => p.Include && p.Role == ParticipantRole.Child)
           ?? Persons.FirstOrDefault(p => p.Include && p.IsChild);

    /// <summary>
    /// The committable questions still open, derived from the draft rather than stored, so the
    /// overview panel can never drift from what <see cref="MissingRequired"/> counts.
    /// </summary>
    public IReadOnlyList<CaseImportQuestion> Questions => CaseImportQuestions.Build(this);

    /// <summary>The blocking subset of <see cref="Questions"/>; empty when the draft may commit.</summary>
    public IReadOnlyList<CaseImportQuestion> MissingRequired
        => Questions.Where(q => q.Required).ToList();

    /// <summary>
    /// A null key returns null without searching; a key that no longer matches any draft also
    /// returns null rather than throwing.
    /// </summary>
    public CaseImportAddressDraft? FindAddress(Guid? key)
        => key is { } k ? Addresses.FirstOrDefault(a => a.Key == k) : null;

    /// <summary>Returns an existing draft with an identical address key, so two people sharing an address resolve to one select entry.</summary>
    public CaseImportAddressDraft AddOrFindAddress(Address address)
    {
        ArgumentNullException.ThrowIfNull(address);
        // Two addresses with the same key collapse into one draft even if other fields differ; the
        // first one added wins and the later Address is discarded.
        var key = CaseImportText.AddressKey(address);
        // The comparison recomputes the key for every stored draft, so a draft whose Address was
        // edited after adding is matched by its current content, not the content it was added
        // with.
        var existing = Addresses.FirstOrDefault(a => CaseImportText.AddressKey(a.Address) == key);
        if (existing is not null) return existing;

        // DisplayName is rendered once here; later edits to Address do not refresh it.
        var draft = new CaseImportAddressDraft { Address = address, DisplayName = address.ToSingleLine() };
        Addresses.Add(draft);
        return draft;
    }

    /// <summary>True when no required question is still open.</summary>
    public bool IsReadyToCommit => MissingRequired.Count == 0;
}
