/*
 * Describes one household within a case, linked by CaseId, with its names, notes and a shared
 * address.
 */
namespace GalneRen.Core.Domain;

/// <summary>
/// Ein Haushalt im Fall mit seiner gemeinsamen Anschrift.
/// </summary>
public sealed class Household : EntityBase
{
    public Guid CaseId { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string DisplayName { get; set; } = string.Empty;
    [Classified(DataSensitivity.HighlySensitive)]
    public string FamilyName { get; set; } = string.Empty;
    /// <summary>
    /// Null when no address is stored; persons that point here by HouseholdId carry a
    /// UseHouseholdAddress flag that refers to this address.
    /// </summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public Address? DefaultAddress { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Notes { get; set; }
    public int SortOrder { get; set; }
}
