namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Signature status of a documentation entry <em>as the user sees it</em>.
/// </summary>
/// <param name="Count">
/// Number of signatures that currently cover the entry. Zero whenever no valid
/// signature is on record, including after a change discarded the earlier ones.
/// </param>
/// <param name="IsSigned">
/// True only while there is a valid signature: the flag is recorded and its stored
/// <see cref="Documentation.SignatureFingerprint"/> still matches the current
/// contents. An edit to wording, title or date makes this false again even if the
/// signatures are physically still attached.
/// </param>
/// <param name="WasInvalidated">
/// True when signatures existed and a content change removed them.
/// </param>
/// <param name="SignedAt">
/// When the valid signatures were taken, or <c>null</c> when nothing covers the
/// current content.
/// </param>
public sealed record DocumentationSignatureState(
    int Count,
    bool IsSigned,
    bool WasInvalidated,
    DateTimeOffset? SignedAt);
