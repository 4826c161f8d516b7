/*
 * Holds a reusable text block with category, group and display order, plus the server-catalogue
 * fields: scope, owners, server id, revision, hash and usage counters. IsSystem and
 * IsServerManaged are computed purely from Scope.
 */
namespace GalneRen.Core.Domain;

public sealed class TemplateText : EntityBase
{
    public TemplateTextCategory Category { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string Title { get; set; } = string.Empty;
    [Classified(DataSensitivity.Operational)]
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true, so a new block is active until it is switched off.
    /// </summary>
    public bool IsActive { get; set; } = true;

    // Server-Baustein-Katalog: geteilte Bausteine leben server-/organisationsseitig,
    // lokale Bausteine bleiben unberührt. Der Server pflegt `Revision` je besessenem Baustein.
    [Classified(DataSensitivity.Operational)]
    public string? Group { get; set; }
    /// <summary>
    /// Scope drives both computed flags: System sets IsSystem, Team or Organization sets
    /// IsServerManaged, and any other value sets neither.
    /// </summary>
    public TemplateScope Scope { get; set; }
    public Guid? OwnerUserId { get; set; }
    public Guid? TeamId { get; set; }
    public Guid? OrganizationId { get; set; }
    public bool IsFavorite { get; set; }
    public int SortOrder { get; set; }
    /// <summary>
    /// Hidden is separate from IsActive; nothing in this class ties one to the other.
    /// </summary>
    public bool Hidden { get; set; }
    public string? Code { get; set; }
    public Guid? ServerId { get; set; }
    public string? ContentHash { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public Guid? UpdatedByUserId { get; set; }
    public int Revision { get; set; }
    /// <summary>Server-Nutzungsmessung (Baustein angewendet) — Sortier- und Relevanzsignal.</summary>
    public DateTimeOffset? LastUsedAtUtc { get; set; }
    public int UsageCount { get; set; }

    public bool IsSystem => Scope == TemplateScope.System;
    /// <summary>Team/Organization kommen vom Server.</summary>
    public bool IsServerManaged => Scope is TemplateScope.Team or TemplateScope.Organization;
}
