using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

/// <summary>
/// Abstraction over the lease signing key.
/// </summary>
public interface ILeaseSigner
{
    string ActiveKid { get; }

    string Sign(LicenseLease lease);

    /// <summary>
    /// Verification keys are listed apart from the active kid so tokens signed with other keys can
    /// still be checked.
    /// </summary>
    IReadOnlyList<VerificationKey> VerificationKeys { get; }
}
