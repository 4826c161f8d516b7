namespace GalneRen.Core.Domain;

/// <summary>Key/Value-Store. Gesundheitsbezogene Werte bekommen hier den Local-Protection-Envelope.</summary>
public sealed class AppSetting : EntityBase
{
    /// <summary>
    /// Both fields are classified as public config. Any protection envelope is carried inside the
    /// Value string itself.
    /// </summary>
    [Classified(DataSensitivity.PublicConfig)]
    public string Key { get; set; } = string.Empty;
    [Classified(DataSensitivity.PublicConfig)]
    public string? Value { get; set; }
}
