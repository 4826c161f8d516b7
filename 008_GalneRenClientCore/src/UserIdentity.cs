namespace GalneRen.Client.Core;

/// <summary>
/// The <c>User-Id</c> a client sends to the licensing service, plus where it came from.
/// </summary>
public sealed record UserIdentity(
    Guid UserId,
    IdentitySource Source,
    Guid? OrganizationId = null,
    string? OrganizationAssertion = null,
    string? EnrollmentAuthorization = null,
    string? LicensingBaseUri = null);
