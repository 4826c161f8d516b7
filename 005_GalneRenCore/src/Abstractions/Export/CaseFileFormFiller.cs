using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// A case record's form revision, as presented by
/// <see cref="ICaseFileFormFiller.GetRevisionAsync"/>: the content to
/// edit, the signatures that go with it, and two fingerprints.
/// <para>
/// <see cref="StoredFingerprint"/> is the fingerprint of the stored record;
/// <see cref="CurrentFingerprint"/> is that of what revising would produce.
/// Comparing them tells UI whether reopening for correction would offer
/// anything new, without a render.
/// </para>
/// </summary>
public sealed record CaseFileRevisionDraft(
    StoredDocument Source,
    DocumentTemplate Template,
    string DisplayName,
    IReadOnlyDictionary<string, string> FieldValues,
    IReadOnlyList<DocumentSignature> Signatures,
    string StoredFingerprint,
    string CurrentFingerprint,
    bool TemplateChanged,
    bool DataChanged)
{
    /// <summary>True when the record carries signatures at all.</summary>
    public bool HasSignatures => Signatures.Count > 0;

    /// <summary>True when the record has signatures and its data has changed.</summary>
    public bool SignaturesAtRisk => HasSignatures && DataChanged;

    /// <summary>
    /// The request that would revise this record, unchanged but for whatever
    /// the caller layers on top.
    /// </summary>
    /// <param name="newSignatures">
    /// Fresh captures to attach. When null, none are attached.
    /// </param>
    public CaseFileFillRequest ToRequest(
        IReadOnlyList<CapturedSignature>? newSignatures = null) =>
        new(
            Source.CaseId ?? Guid.Empty,
            Template,
            DisplayName,
            newSignatures ?? Array.Empty<CapturedSignature>(),
            FieldValues.Count > 0 ? FieldValues : null);
}

/// <summary>
/// What revising would actually take away, computed without rendering.
/// <para>
/// Signatures cannot survive a change of content, so UI needs to warn
/// before the caller hands over a pen. That warning is only worth
/// showing when there is something to lose <i>and</i> the content really
/// is moving, so this carries both halves and leaves the conjunction to
/// <see cref="WillDiscardSignatures"/>.
/// </para>
/// </summary>
public sealed record CaseFileRevisionCheck(
    string Fingerprint,
    bool DataChanged,
    bool TemplateChanged,
    int ExistingSignatureCount,
    int NewSignatureCount)
{
    /// <summary>
    /// True when the record has signatures and its data is changing, so
    /// revising would retire them.
    /// </summary>
    public bool WillDiscardSignatures =>
        ExistingSignatureCount > 0 && DataChanged;

    /// <summary>
    /// How many existing signatures revising keeps: none when they are
    /// discarded, all of them otherwise.
    /// </summary>
    public int RetainedSignatureCount => WillDiscardSignatures
        ? 0
        : ExistingSignatureCount;

    /// <summary>
    /// True when the data changes or new signatures would be attached.
    /// </summary>
    public bool HasChanges => DataChanged || NewSignatureCount > 0;
}
