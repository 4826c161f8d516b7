namespace GalneRen.Core.Security;

/// <summary>
/// Whether a workspace's recovery package needs to be re-wrapped under a newer
/// <see cref="WorkspaceKeyEnvelope.CurrentRewrapFormatVersion"/>. (ADR-0061 / ADR-0067)
/// </summary>
/// <remarks>
/// <see cref="Unknown"/> exists because "the package is unreadable, so the version cannot be
/// confirmed" must never masquerade as "the format is current" — §54's owner must see that the
/// chain could not be verified rather than a reassuring green.
/// </remarks>
public enum RewrapState
{
    /// <summary>The stored format equals the current one.</summary>
    UpToDate = 0,

    /// <summary>The stored format is older than the current one.</summary>
    Rewrap = 1,

    /// <summary>The package could not be read, so the stored format is unknown.</summary>
    Unknown = 2,
}
