namespace GalneRen.Sync.Client;

/// <summary>
/// A signed server licensing assertion for cross-product linking: the assertion envelope,
/// the licensing service's base URI, and the organization/user identity to link.
/// </summary>
public sealed record LicensingAssertionDto(
    string Assertion,
    string FflicenseBaseUri,
    Guid OrganizationId,
    Guid UserId);
