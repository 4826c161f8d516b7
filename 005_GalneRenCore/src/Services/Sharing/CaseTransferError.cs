namespace GalneRen.Core.Services.Sharing;

/// <summary>Why a case transfer failed.</summary>
public enum CaseTransferError
{
    /// <summary>
    /// None = 0 means the transfer succeeded; Unknown is the catch-all.
    /// </summary>
    None,
    Offline,
    InvalidTarget,
    NotOwner,
    NotFound,
    AuthenticationRequired,
    PrivateKeepAccess,
    Unknown,
}
