namespace GalneRen.Server.Contracts;

/// <summary>
/// Server-side view of a reusable text snippet. Clients re-seed the
/// in-box / out-box template <c>Text</c> fields from
/// <see cref="Text"/> so a server-stored snippet replaces the
/// hardcoded SeedCloudProvisioningTemplates boilerplate.
/// </summary>
public sealed record TextSnippetDto
{
    /// <summary>
    /// Stable across Puts so clients can match a re-seeded snippet to their earlier copy; a write
    /// request that supplies this id overwrites it and bumps Revision.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>Display title.</summary>
    public required string Title { get; init; }

    /// <summary>Snippet body. Renderer fills placeholders when the
    /// consumer inserts this template into a document.</summary>
    public required string Text { get; init; }

    /// <summary>Grouping tag for the picker UI (e.g. "Standard",
    /// "Absender"). Defaults to "General".</summary>
    public string Category { get; init; } = "General";

    /// <summary>Sub-grouping tag for the picker UI. Empty when the
    /// snippet has no group.</summary>
    public string Group { get; init; } = "";

    /// <summary>Human-curated identifier the mobile/desktop client
    /// already used before the snippet was cloud-synced. Kept
    /// human-curated so existing code references (placeholder
    /// expansion, send-target selection) continue working after a
    /// re-seed.</summary>
    public string Code { get; init; } = "";

    /// <summary>Visibility scope. <c>"Global"</c> is reserved at the
    /// server for a future org-wide snippet write path; <c>"Team"</c>
    /// is the only writable value today.</summary>
    public required string Scope { get; init; }

    /// <summary>
    /// <see cref="Scope"/> identifier. <c>null</c> for
    /// <c>"Global"</c>; required for <c>"Team"</c>.
    /// </summary>
    public Guid? TeamId { get; init; }

    /// <summary>
    /// Reserved for a future user-scoped snippet write path.
    /// </summary>
    public Guid? OwnerUserId { get; init; }

    /// <summary>Monotonic — every successful Put bumps this.
    /// Clients compare against their last-known value to know
    /// whether to re-seed or ignore.</summary>
    public long Revision { get; init; }
}
