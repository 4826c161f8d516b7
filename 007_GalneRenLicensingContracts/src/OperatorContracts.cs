namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Setzt die Zahl der gekauften Plaetze einer Organisation.
/// </summary>
public sealed record OperatorSetSeatsRequest(int PurchasedSeats);

/// <summary>
/// Gekaufte und zugewiesene Plaetze einer Organisation.
/// </summary>
public sealed record OperatorSetSeatsResponse(
    Guid OrganizationId,
    int PurchasedSeats,
    int AssignedSeats);

/// <summary>
/// Gesponserte Plaetze mit optionalem Ablaufzeitpunkt in UTC.
/// </summary>
public sealed record OperatorSetSponsoredSeatsRequest(
    int SponsoredSeats,
    DateTimeOffset? SponsoredSeatsUntilUtc);

/// <summary>
/// Anlage einer neuen Organisation mit optionaler Schluesselgueltigkeit in Tagen.
/// </summary>
public sealed record OperatorCreateOrganizationRequest(
    int PurchasedSeats,
    string Label,
    int? KeyValidDays);

/// <summary>
/// Ausgestellter Enrollment-Schluessel der neu angelegten Organisation.
/// </summary>
public sealed record OperatorCreateOrganizationResponse(
    Guid EnrollmentKeyId,
    string EnrollmentKey,
    int PurchasedSeats);
