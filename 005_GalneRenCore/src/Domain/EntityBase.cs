namespace GalneRen.Core.Domain;

/// <summary>
/// Basis jeder gespeicherten Entität: die Id, unter der das Repository sie findet, und die
/// Zeitstempel, die der Speicher beim Schreiben setzt.
/// </summary>
public abstract class EntityBase
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Set by the store on the first save while it still holds the default value.</summary>
    public DateTimeOffset CreatedAt { get; set; }

    /// <summary>Set by the store on every save.</summary>
    public DateTimeOffset UpdatedAt { get; set; }
}
