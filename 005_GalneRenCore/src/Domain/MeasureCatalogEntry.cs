namespace GalneRen.Core.Domain;

/// <summary>
/// Ein Eintrag im Maßnahmenkatalog, aus dem eine <see cref="CaseMeasure"/> vorbelegt wird
/// (Systemeinträge oder vom Träger-Server übernommene).
/// </summary>
public sealed class MeasureCatalogEntry : EntityBase
{
    /// <summary>Id des Eintrags auf dem Server; null bei lokalen Einträgen.</summary>
    public Guid? ServerId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Area { get; set; }
    public string? LegalBasis { get; set; }
    public bool IsSystem { get; set; }
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
}
