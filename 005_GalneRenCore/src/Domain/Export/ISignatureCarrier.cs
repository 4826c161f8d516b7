namespace GalneRen.Core.Domain.Export;

/// <summary>
/// An artefact that carries a list of hand-drawn signatures (§50.4, ADR-0030).
/// The only two implementers are the template-based casefile export and the rich
/// note — there is deliberately no shared base type, so the two cannot be
/// confused with each other.
/// </summary>
public interface ISignatureCarrier
{
    /// <summary>
    /// The artefact's signature list. Mutating the returned list mutates the artefact.
    /// </summary>
    List<DocumentSignature> Signatures { get; }
}
