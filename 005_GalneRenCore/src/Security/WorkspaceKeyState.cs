namespace GalneRen.Core.Security;

/// <summary>
/// The four key states reported on the device/key info page (§54.3 / ADR-0094),
/// computed by <see cref="IWorkspaceKeyManager.GetKeyInfo"/>. The workspace key (level 3)
/// only ever leaves an activation blob in ADR-0062 V3, so there is normally no pairing in
/// <see cref="Ready"/>; <see cref="Fresh"/> and <see cref="Unreadable"/> are where the key
/// material can no longer be reproduced.
/// </summary>
public enum WorkspaceKeyState
{
    /// <summary>The key material could be confirmed on this device.</summary>
    Ready = 0,

    /// <summary>The item does not exist yet — the workspace has never written protected data.</summary>
    Fresh = 1,

    /// <summary>The material exists but could not be unsealed or fetched on this device.</summary>
    Unreadable = 2,

    /// <summary>Neither of the above could be established.</summary>
    Unknown = 3,
}
