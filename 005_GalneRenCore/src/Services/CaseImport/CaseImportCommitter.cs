using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Casework;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>Ein Quelldokument, das der Import direkt in den neuen Fall schiebt.</summary>
/// <param name="FileName">Originaler Dateiname; dient auch als Anzeigename des Dokuments im Fall.</param>
/// <param name="Content">Die Dateibytes, so wie geliefert.</param>
/// <param name="MimeType">MIME-Typ der Datei.</param>
public sealed record CaseImportSourceFile(string FileName, byte[] Content, string MimeType);

/// <summary>Ergebnis des Anlegens aus einem geprueften Vorschlag.</summary>
public sealed record CaseImportCommitResult
{
    /// <summary>Der angelegte Fall.</summary>
    public Case Case { get; }

    /// <summary>Die angelegten Haushalte.</summary>
    public IReadOnlyList<Household> Households { get; }

    /// <summary>Die angelegten Personen.</summary>
    public IReadOnlyList<Person> Persons { get; }

    /// <summary>Eine angelegte Massnahme, falls im Vorschlag eine benannte vorkam.</summary>
    public CaseMeasure? Measure { get; }

    /// <summary>Das gelegte Quelldokument; <c>null</c>, wenn der Import ohne Datei lief.</summary>
    public StoredDocument? SourceDocument { get; }

    /// <summary>True, wenn der Fall steht, die Datei aber nicht gelegt werden konnte.</summary>
    public bool SourceDocumentFailed { get; }

    /// <summary>Erzeugt ein Ergebnis, in dem alle Felder belegt sind.</summary>
    public CaseImportCommitResult(
        Case Case, IReadOnlyList<Household> Households, IReadOnlyList<Person> Persons,
        CaseMeasure? Measure, StoredDocument? SourceDocument, bool SourceDocumentFailed)
    {
        this.Case = Case;
        this.Households = Households;
        this.Persons = Persons;
        this.Measure = Measure;
        this.SourceDocument = SourceDocument;
        this.SourceDocumentFailed = SourceDocumentFailed;
    }
}

/// <summary>Erzeugt aus einem geprueften <see cref="CaseImportDraft"/> einen neuen Fall samt Haushalten, Personen und Kontakten.</summary>
/// <remarks>
/// Schreibt in <em>einer</em> Transaktion — Fall, Haushalte, Personen, Kontakte und Massnahme kommen zusammen oder gar nicht an. Liegt eine Datei bei, wird sie anschliessend als Dokument im Fall abgelegt; scheitert das, bleibt der Fall bestehen.
/// </remarks>
public sealed class CaseImportCommitter
{
    /// <summary>Standardfarbe eines neuen Falls.</summary>
    public const string DefaultColorHex = "#0E6E77";

    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly IDocumentLibrary? _library;

    /// <summary>Erzeugt den Schreiber.</summary>
    /// <param name="store">Zielspeicher.</param>
    /// <param name="clock">Zeitquelle fuer das Anlagedatum des Quelldokuments im Tresor.</param>
    /// <param name="library">Tresor; <c>null</c> erlaubt das Anlegen ohne Datei.</param>
    public CaseImportCommitter(IDataStore store, IClock clock, IDocumentLibrary? library = null)
    {
        _store = store;
        _clock = clock;
        _library = library;
    }

    /// <summary>Legt alle uebernommenen Werte an.</summary>
    /// <param name="draft">Der gepruefte Vorschlag.</param>
    /// <param name="source">Optionale Quelldatei; ohne sie kommt keine Dokument-Zeile.</param>
    /// <param name="ct">Abbruch.</param>
    /// <exception cref="UserFacingException">Der Vorschlag ist unvollstaendig oder einer der Werte ist unplausibel.</exception>
    public async Task<CaseImportCommitResult> CommitAsync(
        CaseImportDraft draft, CaseImportSourceFile? source = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(draft);

        // Stops before anything is built: every required question still open in the draft is
        // joined by its prompt into one error message, so nothing is written for an incomplete
        // proposal.
        var missing = draft.MissingRequired;

        if (missing.Count > 0)
        {
            throw new UserFacingException(CoreStrings.Format(
                "CaseImport_Err_NotReady", string.Join(", ", missing.Select(q => q.Prompt))));
        }

        // Nur Adressen, an denen eine uebernommene Person haengt; die des Kindes zuerst.
        var included = draft.Persons
            .Where(p => p.Include && !string.IsNullOrWhiteSpace(p.DisplayName))
            .ToList();

        var child = draft.PrimaryChild;

        // The ordering key is false for the child's address, and false sorts before true, so the
        // child's household gets SortOrder 0. Addresses no included person points to are dropped
        // and create no household.
        var addresses = draft.Addresses
            .Where(a => included.Any(p => p.AddressKey == a.Key))
            .OrderBy(a => a.Key != child?.AddressKey)
            .ToList();

        var caseEntity = new Case
        {
            Alias = draft.Alias.Trim(),
            FileNumber = Clean(draft.FileNumber),
            HelpType = draft.HelpType!.Value,
            CustomHelpType = draft.HelpType == HelpType.Other ? Clean(draft.CustomHelpType) : null,
            Status = CaseStatus.Active,
            StartDate = draft.StartDate!.Value,
            Address = child is null ? null : draft.FindAddress(child.AddressKey)?.Address.ToSingleLine(),
            CaseworkerName = Clean(draft.CaseworkerName),
            CaseworkerContact = Clean(draft.CaseworkerContact),
            ResponsibleAuthority = Clean(draft.ResponsibleAuthority),
            KeyInformation = Clean(draft.KeyInformation),
            ColorHex = DefaultColorHex,
            QuotaPeriod = QuotaPeriod.Monthly,
        };

        ValidationResult validation;

        // Dieselbe Pruefung wie im Falleditor, bevor Werte aus dem Import geschrieben werden.
        if (!(validation = Validators.ValidateCase(caseEntity)).IsValid)
        {
            throw new UserFacingException(string.Join("\n", validation.Errors));
        }

        var households = new List<Household>();
        var byAddress = new Dictionary<Guid, Household>();

        foreach (var addressDraft in addresses)
        {
            var value = addressDraft.Address;

            // An address that fails the rules is skipped rather than rejected; persons pointing at
            // it end up without a household and may fall back to their own address.
            if (AddressRules.Check(value.Street, value.HouseNumber, value.PostalCode, value.City, value.CountryCode) != AddressIssue.None)
            {
                continue;
            }

            var household = new Household
            {
                CaseId = caseEntity.Id,
                DisplayName = string.IsNullOrWhiteSpace(addressDraft.DisplayName) ? value.ToSingleLine() : addressDraft.DisplayName.Trim(),
                DefaultAddress = Copy(value),
                SortOrder = households.Count,
            };

            households.Add(household);
            // Persons find their household through this map by address key, so only addresses that
            // passed the check can be linked.
            byAddress[addressDraft.Key] = household;
        }

        var persons = new List<Person>();
        var phones = new List<PhoneContact>();
        var emails = new List<EmailContact>();

        foreach (var personDraft in included)
        {
            Household? household = null;

            // A person whose address key is null or points to a skipped address stays without a
            // household and HouseholdId stays null.
            if (personDraft.AddressKey is { } key && byAddress.TryGetValue(key, out var found))
            {
                household = found;
            }

            // Eine eigene Anschrift nur fuer Personen ohne Haushalt und nur, wenn sie gueltig ist.
            Address? own = household is null && personDraft.OwnAddress is { IsEmpty: false } o
                && AddressRules.Check(o.Street, o.HouseNumber, o.PostalCode, o.City, o.CountryCode) == AddressIssue.None
                ? Copy(o)
                : null;

            // Fuer die Adresszeile: die eigene Anschrift, sonst die des Haushalts.
            var personAddress = own ?? household?.DefaultAddress;

            // A death date before the birth date is dropped; with no birth date any death date is
            // kept. Lineage is kept only for roles that support it, otherwise None.
            var person = new Person
            {
                CaseId = caseEntity.Id,
                DisplayName = personDraft.DisplayName.Trim(),
                GivenName = Clean(personDraft.GivenName),
                FamilyName = Clean(personDraft.FamilyName),
                BirthDate = personDraft.BirthDate,
                DeathDate = personDraft.DeathDate is { } died && (personDraft.BirthDate is not { } born || died >= born) ? died : null,
                BirthPlace = Clean(personDraft.BirthPlace),
                Gender = personDraft.Gender,
                Nationality = Clean(personDraft.Nationality),
                MaritalStatus = personDraft.MaritalStatus,
                HealthInsurance = Clean(personDraft.HealthInsurance),
                ChildBenefitNumber = Clean(personDraft.ChildBenefitNumber),
                Organization = Clean(personDraft.Organization),
                Lineage = PersonRoles.SupportsLineage(personDraft.Role) ? personDraft.Lineage : FamilyLineage.Unspecified,
                Role = personDraft.Role,
                Roles = [personDraft.Role],
                HouseholdId = household?.Id,
                IsHouseholdMember = household is not null && personDraft.IsHouseholdMember,
                IsChild = personDraft.IsChild || personDraft.Role == ParticipantRole.Child,
                IsActive = true,
                UseHouseholdAddress = household is not null,
                PrimaryAddress = own,
                Address = personAddress is { IsEmpty: false } ? personAddress.ToSingleLine() : Clean(personDraft.RawAddress),
                Note = Clean(personDraft.Note),
                SortOrder = persons.Count,
            };

            // Blank numbers are filtered before Select, so the index counts only kept entries:
            // with entries "", "0301", "0302" the first kept number gets index 0, IsPrimary true
            // and SortOrder 0.
            var phonesOf = personDraft.Phones
                .Where(p => !string.IsNullOrWhiteSpace(p.Number))
                .Select((p, index) => new PhoneContact
                {
                    PersonId = person.Id,
                    Label = p.Label,
                    RawNumber = p.Number.Trim(),
                    NormalizedNumber = ContactUri.NormalizePhone(p.Number.Trim(), "+49"),
                    IsPrimary = index == 0,
                    SortOrder = index,
                })
                .ToList();

            // Same rule as for phones: the first non-blank address becomes primary with SortOrder
            // 0.
            var emailsOf = personDraft.Emails
                .Where(e => !string.IsNullOrWhiteSpace(e.Address))
                .Select((e, index) => new EmailContact
                {
                    PersonId = person.Id,
                    Label = e.Label,
                    Address = e.Address.Trim(),
                    IsPrimary = index == 0,
                    SortOrder = index,
                })
                .ToList();

            // Die erste Rufnummer und E-Mail-Adresse stehen auch direkt an der Person.
            person.Phone = phonesOf.FirstOrDefault()?.RawNumber;
            person.Email = emailsOf.FirstOrDefault()?.Address;

            persons.Add(person);
            phones.AddRange(phonesOf);
            emails.AddRange(emailsOf);
        }

        // A measure is created only when its name has non-whitespace text; its start date follows
        // the case start date.
        var measure = draft.Measure is { } m && Clean(m.Name) is { } measureName
            ? new CaseMeasure
            {
                CaseId = caseEntity.Id,
                Name = measureName,
                LegalBasis = Clean(m.LegalBasis),
                StartDate = caseEntity.StartDate,
                Status = MeasureStatus.Active,
                SortOrder = 0,
            }
            : null;

        // Vor dem Schreiben noch einmal auf Abbruch pruefen.
        ct.ThrowIfCancellationRequested();

        // Everything goes into one transaction, so a failure leaves no partial case. The case is
        // written first, then households, persons, contacts and the measure, matching the order in
        // which entities reference each other.
        await _store.RunInTransactionAsync(tx =>
        {
            tx.Upsert(caseEntity);

            foreach (var household in households)
            {
                tx.Upsert(household);
            }

            foreach (var person in persons)
            {
                tx.Upsert(person);
            }

            foreach (var phone in phones)
            {
                tx.Upsert(phone);
            }

            foreach (var email in emails)
            {
                tx.Upsert(email);
            }

            if (measure is not null)
            {
                tx.Upsert(measure);
            }
        }, ct)
            .ConfigureAwait(false);

        // The source file is stored only after the transaction has finished, so a failure here can
        // no longer undo the case.
        StoredDocument? stored = null;
        var sourceFailed = false;

        // An empty file, a missing library or no source at all skip this step; then SourceDocument
        // stays null and SourceDocumentFailed stays false.
        if (source is not null && _library is not null && source.Content.Length > 0)
        {
            try
            {
                // Without a file name, the case alias becomes the title and "import" becomes the
                // file name.
                stored = await _library.SaveAsync(
                    new StoredDocument
                    {
                        CaseId = caseEntity.Id,
                        DocumentTypeId = "imported",
                        Title = string.IsNullOrWhiteSpace(source.FileName) ? caseEntity.Alias : source.FileName.Trim(),
                        ProfileId = "imported",
                        GeneratedAt = _clock.Now,
                        Status = DocumentStatusLevel.Final,
                    },
                    [new ExportFile(string.IsNullOrWhiteSpace(source.FileName) ? "import" : source.FileName.Trim(), source.Content, source.MimeType)],
                    null,
                    ct)
                    .ConfigureAwait(false);

                // Den beim Import erkannten Text am Dokument ablegen, damit die Suche ihn findet.
                if (!string.IsNullOrWhiteSpace(draft.SourceText))
                {
                    stored.ExtractedText = draft.SourceText;
                    // This is a second, separate write; if it fails after SaveAsync, stored is
                    // still returned and SourceDocumentFailed is set as well.
                    await _store.StoredDocuments.UpsertAsync(stored, ct).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on to the caller even though the case is already saved,
                // instead of being reported as a failed file.
                throw;
            }
            catch (Exception)
            {
                // Any other error is only flagged in the result; the case, households and persons
                // remain saved.
                sourceFailed = true;
            }
        }

        return new CaseImportCommitResult(caseEntity, households, persons, measure, stored, sourceFailed);
    }

    /// <summary>
    /// Returns a new instance with trimmed parts, so the draft's address is not shared with stored
    /// entities. A blank country code becomes "DE", and others are upper-cased, so " de " becomes
    /// "DE".
    /// </summary>
    private static Address Copy(Address a) => new()
    {
        Street = Clean(a.Street),
        HouseNumber = Clean(a.HouseNumber),
        PostalCode = Clean(a.PostalCode),
        City = Clean(a.City),
        AdditionalLine = Clean(a.AdditionalLine),
        CountryCode = string.IsNullOrWhiteSpace(a.CountryCode) ? "DE" : a.CountryCode.Trim().ToUpperInvariant(),
    };

    /// <summary>
    /// Blank or whitespace-only input becomes null instead of an empty string, so optional fields
    /// stay unset.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
