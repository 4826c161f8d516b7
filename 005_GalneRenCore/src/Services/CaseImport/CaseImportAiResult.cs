namespace GalneRen.Core.Services.CaseImport;

/// <summary>Outcome of the AI-assisted import path: the merged draft plus user-facing diagnostics.</summary>
public sealed class CaseImportAiResult
{
    /// <summary>Chunks the extractor processed on behalf of this document; 0 when the AI path never ran.</summary>
    public int ChunksProcessed { get; init; }

    /// <summary>The merged draft - empty when the AI path had nothing usable to offer.</summary>
    public CaseImportDraft Draft { get; init; } = new();

    /// <summary>Candidates that could not be placed into the draft.</summary>
    public int Discarded { get; init; }

    /// <summary>True when the document had to be cut down to the request ceiling.</summary>
    public bool Truncated { get; init; }

    /// <summary>True when the AI path itself failed.</summary>
    public bool Failed { get; init; }

    /// <summary>True when the extractor declined the document outright and returned no extraction.</summary>
    public bool Refused { get; init; }
}
