using System;
using System.Collections.Generic;

namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Public key entry surfaced to clients in the server info response
/// so they can rotate to a new active key without re-deploying.
/// </summary>
public sealed record VerificationKey(string Kid, string Algorithm, string PublicKeyPem, bool IsActive);

/// <summary>Server info response — server capabilities, public metadata, and trusted verification keys.</summary>
public sealed record ServerInfoResponse(
    string Product,
    string ApiVersion,
    int MaxDevicesPerUser,
    int GraceWarningHours,
    int GraceExpiryHours,
    IReadOnlyList<VerificationKey> VerificationKeys)
{
    /// <summary>True when the server speaks the API version this client's requests use (/api/v1).</summary>
    public bool Compatible => string.Equals(ApiVersion, "v1", StringComparison.OrdinalIgnoreCase);
}

/// <summary>Request body for creating a standalone account.</summary>
public sealed record StandaloneCreateRequest(string? DisplayHint, string Platform, string AppVersion);

/// <summary>Response from creating a standalone account. The client must store the recovery code locally.</summary>
public sealed record StandaloneCreateResponse(Guid FokusUserId, string RecoveryCode);

/// <summary>Request body for recovering a standalone account.</summary>
public sealed record StandaloneRecoverRequest(Guid FokusUserId, string RecoveryCode);

/// <summary>Response from recovering a standalone account.</summary>
public sealed record StandaloneRecoverResponse(Guid FokusUserId, string RecoveryCode);

/// <summary>
/// Request body for deleting a standalone account. Caller proves ownership with the
/// recovery code.
///
/// <para><c>AcknowledgeActiveStoreSubscription</c> is optional and defaults to false.</para>
/// </summary>
public sealed record StandaloneDeleteRequest(
    Guid FokusUserId,
    string RecoveryCode,
    bool AcknowledgeActiveStoreSubscription = false);
