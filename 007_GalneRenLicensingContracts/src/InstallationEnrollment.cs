namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Anfrage zur Anmeldung einer Installation mit einem Enrollment-Schluessel.
/// </summary>
public sealed record InstallationEnrollRequest(
    string EnrollmentKey,
    Guid OrganizationId,
    Guid InstallationId,
    string PublicKeyPem);

/// <summary>
/// Antwort auf eine erfolgreiche Anmeldung einer Installation.
/// </summary>
public sealed record InstallationEnrollResponse(
    Guid OrganizationId,
    int PurchasedSeats);
