namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Einrichtung (Kostenträger, Leistungserbringer, Netzwerkpartner, Jugendamt …), auf die
/// Maßnahmen und Rechnungen verweisen.
/// </summary>
public sealed class InstitutionReference : EntityBase
{
    /// <summary>Id des Eintrags auf dem Server; null bei lokalen Einträgen.</summary>
    public Guid? ServerId { get; set; }
    public Guid? OrganizationId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string Name { get; set; } = string.Empty;
    /// <summary>Die Rollen der Einrichtung; die erste gilt als Hauptrolle.</summary>
    public List<InstitutionType> Types { get; set; } = [];
    [Classified(DataSensitivity.Sensitive)]
    public Address? Address { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Phone { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Email { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Notes { get; set; }
    public bool IsActive { get; set; } = true;
}
