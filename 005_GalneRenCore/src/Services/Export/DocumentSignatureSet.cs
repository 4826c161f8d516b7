using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// The growing list the signatures on one draft collect into; it replays onto a document
/// model through <see cref="DocumentSignatureBlock"/> so the printed block uses the same
/// consented standard as the stored records.
/// </summary>
public sealed class DocumentSignatureSet
{
    private readonly List<CapturedSignature> _items = new();

    /// <summary>
    /// Exposes the live list read-only; callers see later Adds without re-fetching.
    /// </summary>
    public IReadOnlyList<CapturedSignature> Items => _items;

    /// <summary>Number of signatures collected on this draft.</summary>
    public int Count => _items.Count;

    /// <summary>Whether a Fachkraft has signed yet (a finished document requires one).</summary>
    public bool HasPractitioner => _items.Any(s => s.Role == DocumentSignerRole.Practitioner);

    /// <summary>
    /// Appends a captured signature. A new practitioner signature replaces any practitioner
    /// signature collected before; cosigners already collected stay.
    /// </summary>
    public CapturedSignature Add(CapturedSignature signature)
    {
        ArgumentNullException.ThrowIfNull(signature);
        // Name and image are checked here so no printed field or stored hash is built from an
        // empty signature.
        if (string.IsNullOrWhiteSpace(signature.SignerName))
        {
            throw new ArgumentException("Signer name required.", nameof(signature));
        }
        if (signature.ImagePng is not { Length: > 0 })
        {
            throw new ArgumentException("Signature image required.", nameof(signature));
        }
        // Removing earlier practitioner entries before adding keeps at most one practitioner in
        // the set; a second Add replaces, not appends.
        if (signature.Role == DocumentSignerRole.Practitioner)
        {
            _items.RemoveAll(s => s.Role == DocumentSignerRole.Practitioner);
        }
        _items.Add(signature);
        return signature;
    }

    /// <summary>Removes a signature (e.g. retracting before signing).</summary>
    public bool Remove(CapturedSignature signature) => _items.Remove(signature);

    public void Clear() => _items.Clear();

    /// <summary>Replay the captured signatures onto the artifact's printed block.</summary>
    public void ApplyTo(DocumentModel model, bool defaultFields)
        => DocumentSignatureBlock.Apply(model, _items, defaultFields);
}
