namespace GalneRen.Server.Contracts;

/// <summary>
/// Registry entry for a globally visible organisational template.
/// Carries the minimum metadata the client needs to
/// locate / fetch / render / print / send a Global template and to
/// re-resolve team overrides.
///
/// Template assets are resolved through the app's template resolver
/// pipeline and are not served directly to clients.
///
/// <see cref="Scope"/> and <see cref="TargetId"/> are strings rather
/// than typed enums so the wire format stays compatible with the
/// local registry without forcing a wire-format migration. Valid
/// values are documented on each property.
/// </summary>
public sealed record OrgTemplateDto
{
    /// <summary>
    /// Client-visible identity of the registry entry; the local registry keys upserts and
    /// team-override re-resolution on it.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Selects how the entry is read: Pdf and ImportableDocument carry PayloadJson, while
    /// LetterText and PrintLabelSet leave it null.
    /// </summary>
    public required OrgTemplateKind Kind { get; init; }

    /// <summary>Display name. Absolute-path-shaped values are
    /// defensively path-stripped by the local registry on
    /// upsert / seed.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// Visibility scope. Valid values: <c>"Global"</c> (the only
    /// scope the server accepts).
    /// <c>"Team"</c> and <c>"Owner"</c> are reserved
    /// and will be validated separately when those write paths
    /// land. Defaults to <c>"Global"</c>.
    /// </summary>
    public string Scope { get; init; } = "Global";

    /// <summary>
    /// Optional target id for the <see cref="Scope"/>. <c>null</c>
    /// for Global; team id for Team (reserved); user id for Owner
    /// (reserved).
    /// </summary>
    public Guid? TargetId { get; init; }

    /// <summary>Inline payload (PDF-fill JSON for Pdf;
    /// rendering-service-model JSON for ImportableDocument). <c>null</c> for
    /// LetterText and PrintLabelSet until the text template authoring
    /// model is settled.</summary>
    public string? PayloadJson { get; init; }

    /// <summary>
    /// Document type id for <see cref="OrgTemplateKind.ImportableDocument"/>
    /// templates. Null for all other kinds.
    ///
    /// Importable-document templates SHOULD always be Global for now.
    /// The schema and editor must allow team/owner override scopes later,
    /// but the current reconciliation story does not yet cover local-vs-
    /// server precedence for document templates. The seeder skips any
    /// non-Global row server-side.
    /// </summary>
    public string? DocumentTypeId { get; init; }

    /// <summary>Stable template category id (e.g. "letter",
    /// "invoice"). Auto-derived from <see cref="DocumentTypeId"/>
    /// when unset.</summary>
    public string? Category { get; init; }

    /// <summary>Template version stamp.</summary>
    public string? TemplateVersion { get; init; }

    /// <summary>Language tag (BCP-47-ish).</summary>
    public string? Language { get; init; }

    /// <summary>Placeholder declarations (JSON array).</summary>
    public string? Placeholders { get; init; }

    /// <summary>
    /// Nullable because an entry can exist before any content has been hashed; clients compare it
    /// to decide whether a cached asset is stale.
    /// </summary>
    public string? ContentHash { get; init; }

    /// <summary>
    /// Payload size in bytes; zero when there is no payload, since the default of long is zero.
    /// </summary>
    public long SizeBytes { get; init; }

    /// <summary>
    /// Clients compare this against their last-known value to decide whether to refetch; zero means
    /// unset.
    /// </summary>
    public long Revision { get; init; }
}
