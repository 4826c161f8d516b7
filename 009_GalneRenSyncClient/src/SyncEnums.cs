/*
 * Declares the sync mode, the states a sync client can report, and the kinds of sync errors.
 */
using System.Text.Json;
using System.Threading.Channels;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Standalone is zero, so a SyncMode field left unset defaults to it.
/// </summary>
public enum SyncMode { Standalone, OrganizationServer }

/// <summary>
/// Synchronized is zero and is the default state.
/// </summary>
public enum SyncState
{
    Synchronized,
    Offline,
    Pending,
    Syncing,
    Conflict,
    AuthenticationRequired,
    AppLockRequired
}

public enum SyncErrorKind
{
    Network,
    AuthenticationRequired,
    WrongServer,
    ClientVersionUnsupported,
    DeviceNotAuthorized,
    SeatUnavailable,
    LicenseUnavailable,
    AccessDenied,
    Forbidden,
    NotFound,
    StorageFull,
    Server
}
