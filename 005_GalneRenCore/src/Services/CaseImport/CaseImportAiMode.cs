namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Whether the local model reads the document, for this import. AI output is never applied
/// directly — every value it produces is shown as a suggestion in Stage 3, with its origin,
/// and the user applies or discards it there.
/// </summary>
public enum CaseImportAiMode
{
    /// <summary>No AI pass at all.</summary>
    Off,

    /// <summary>AI runs only where the deterministic pass left fields unresolved or reported a
    /// warning. Suggestions are a filler for what the parser could not reach; they never
    /// compete with a value the parser already found.</summary>
    Auto,

    /// <summary>AI runs unconditionally, and its suggestions compete with the parsed values —
    /// surfaced as differences, never discarded silently.</summary>
    Always,
}
