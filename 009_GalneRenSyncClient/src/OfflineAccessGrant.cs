/*
 * Declares only status enums for offline access: grant checks, token exchange, overall access
 * state, keyset updates and secure storage lookups.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace GalneRen.Sync.Client;

/// <summary>
/// Valid is zero, so an unset status reads as Valid; the same holds for Success, Missing, Applied
/// and Found in the enums below.
/// </summary>
public enum OfflineGrantStatus
{
    Valid,
    Malformed,
    SignatureInvalid,
    Expired,
    WrongDevice,
    WrongServer,
    WrongUser,
    WrongOrganization,
    IssuedInFuture,
    UntrustedKey,
    PolicyDowngraded
}

public enum TokenExchangeStatus
{
    Success,
    Rejected,
    Transient
}

public enum OfflineAccessState
{
    Missing,
    Valid,
    Expired,
    Invalid,
    Corrupt,
    SecureStoreUnavailable
}

public enum OfflineGrantKeysetResult
{
    Applied,
    Unchanged,
    RejectedMalformed,
    RejectedSignature,
    RejectedWrongServer,
    RejectedDowngrade
}

public enum OfflineAccessStorageStatus
{
    Found,
    Missing,
    Corrupt,
    Locked,
    TemporarilyUnavailable,
    PermanentlyUnavailable
}
