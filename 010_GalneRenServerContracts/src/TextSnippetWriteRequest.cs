namespace GalneRen.Server.Contracts;

/// <summary>
/// Admin write body for a reusable text snippet. Client-supplied
/// <see cref="Id"/> makes create idempotent and Puts overwrite that
/// id unconditionally (revision +1).
/// </summary>
public sealed record TextSnippetWriteRequest
{
    /// <summary>Snippet id the caller wants to own. Null = server
    /// mints a fresh id.</summary>
    public Guid? Id { get; init; }

    /// <summary>Display title.</summary>
    public required string Title { get; init; }

    /// <summary>Snippet body. Renderer fills placeholders when the
    /// consumer inserts this template into a document.</summary>
    public required string Text { get; init; }

    /// <summary>Grouping tag for the picker UI.</summary>
    public string Category { get; init; } = "General";

    /// <summary>Sub-grouping tag for the picker UI.</summary>
    public string Group { get; init; } = "";

    /// <summary>Human-curated identifier the mobile/desktop client
    /// already used before the snippet was cloud-synced.</summary>
    public string Code { get; init; } = "";

    /// <summary>Visibility scope. <c>"Global"</c> (reserved) or
    /// <c>"Team"</c> (writable now).</summary>
    public required string Scope { get; init; }

    /// <summary>
    /// Required when <see cref="Scope"/> is <c>"Team"</c>; must be
    /// null for <c>"Global"</c>.
    /// </summary>
    public Guid? TeamId { get; init; }
}
