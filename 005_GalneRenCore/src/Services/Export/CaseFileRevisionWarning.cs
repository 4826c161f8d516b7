namespace GalneRen.Core.Services.Export;

/// <summary>
/// A warning about editing a case file in place: does doing so keep the signatures already on it,
/// or discard them? (ADR-0181 §4) — distinct from both the "edit" and the "delete" warnings, which
/// carry their own, unrelated copy.
/// </summary>
public enum CaseFileRevisionWarning
{
    /// <summary>Never shown — a file under no obligation to carry anything (absent or future
    /// <c>SignatureState</c>) has nothing to keep or discard, so this does not prompt at all.</summary>
    None = 0,

    /// <summary>The template still exists and every signature's <c>ImagePart</c> is present — an
    /// edit in place keeps every signature on the file.</summary>
    SignaturesAtRisk = 1,

    /// <summary>The template is absent, or at least one signature's <c>ImagePart</c> is — an edit
    /// in place can only discard them.</summary>
    SignaturesWillBeDiscarded = 2,
}
