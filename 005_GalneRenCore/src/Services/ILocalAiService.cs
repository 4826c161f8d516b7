using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Local AI drafting service (master §21). Whether a local model is attached,
/// and producing a draft text from structured features — never facts; the user
/// must review and may edit. Drafts are recorded as AI-assisted; the log
/// contains no content, and content only on explicit opt-in.
/// </summary>
public interface ILocalAiService
{
    /// <summary>
    /// Whether a local model is attached. Always available: without one the
    /// draft is built from features with a plain-language notice that no model
    /// is attached.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>The bodies draft texts are referenced by — caller-supplied so the core stays resource-free.</summary>
    DocumentationDraft CreateDocumentationDraft(LocalAiDraftInput input, DraftLabels? labels = null);
}
