namespace GalneRen.Desktop.Services;

/// <summary>The result of handing a case to another team member (<see cref="CaseTransfer"/>).</summary>
public enum CaseTransferOutcome
{
    /// <summary>The server moved the case.</summary>
    Transferred,

    /// <summary>No server connection or sign-in.</summary>
    Offline,

    /// <summary>The chosen person cannot take the case.</summary>
    InvalidTarget,

    /// <summary>Only the owner may transfer the case.</summary>
    NotOwner,

    /// <summary>The server does not know the case.</summary>
    NotFound,

    /// <summary>The sync before the transfer did not complete.</summary>
    SyncFailed,

    /// <summary>Local changes have not all reached the server.</summary>
    PendingChanges,

    /// <summary>A private case cannot keep access for the previous owner.</summary>
    PrivateKeepAccess,

    /// <summary>Any other failure.</summary>
    Failed,
}
