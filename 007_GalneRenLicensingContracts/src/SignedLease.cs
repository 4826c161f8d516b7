namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Wire shape kept by the client: the signed token together with the lease content
/// it carries, so the client can read the lease without parsing the token.
/// </summary>
public sealed record SignedLease(string Token, LicenseLease Lease);
