namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Person im Fall (Kind, Elternteil, Netzwerkpartner …). Telefon und E-Mail liegen als
/// eigene Zeilen (<see cref="PhoneContact"/>, <see cref="EmailContact"/>) an der Person.
/// </summary>
public sealed class Person : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid? HouseholdId { get; set; }

    [Classified(DataSensitivity.HighlySensitive)]
    public string DisplayName { get; set; } = string.Empty;
    [Classified(DataSensitivity.HighlySensitive)]
    public string? GivenName { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? FamilyName { get; set; }

    /// <summary>Die bisherige Einzelrolle; <see cref="Roles"/> führt alle Rollen.</summary>
    public ParticipantRole Role { get; set; }
    public List<ParticipantRole> Roles { get; set; } = [];
    public FamilyLineage Lineage { get; set; }
    public bool IsChild { get; set; }
    public PersonGender Gender { get; set; }
    public MaritalStatus MaritalStatus { get; set; }

    [Classified(DataSensitivity.HighlySensitive)]
    public DateOnly? BirthDate { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public DateOnly? DeathDate { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? BirthPlace { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Nationality { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? HealthInsurance { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? ChildBenefitNumber { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Organization { get; set; }

    public bool IsActive { get; set; } = true;
    public bool IsHouseholdMember { get; set; } = true;
    /// <summary>Eine Person mit eigener Anschrift nutzt die Haushaltsanschrift nicht mehr.</summary>
    public bool UseHouseholdAddress { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public Address? PrimaryAddress { get; set; }

    /// <summary>Frühere Freitext-Anschrift; <see cref="PrimaryAddress"/> ersetzt sie.</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Address { get; set; }
    /// <summary>Frühere Einzelnummer; neue Nummern liegen als <see cref="PhoneContact"/> vor.</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Phone { get; set; }
    /// <summary>Frühere Einzeladresse; neue Adressen liegen als <see cref="EmailContact"/> vor.</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Email { get; set; }

    [Classified(DataSensitivity.HighlySensitive)]
    public string? Note { get; set; }
    public int SortOrder { get; set; }
}
