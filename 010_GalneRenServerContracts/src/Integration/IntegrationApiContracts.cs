using System.Collections.Immutable;

namespace GalneRen.Server.Contracts.Integration;

/// <summary>
/// One record in a bulk appointment sync. Intervals travel as
/// organization-local date plus wall-clock, never absolute time. <c>ExternalId</c> is
/// the upserting upstream id as an opaque string.
/// </summary>
public sealed record IntegrationAppointmentUpload(
    DateOnly Date,
    TimeOnly Start,
    TimeOnly End,
    string Kind,
    string? Location,
    string? Note,
    string? ExternalId);

/// <summary>
/// ServerTime is an absolute DateTimeOffset, unlike the organization-local date and wall-clock
/// fields in IntegrationAppointmentUpload.
/// </summary>
public sealed record IntegrationHealth(
    string Status,
    string Client,
    IReadOnlyList<string> Scopes,
    DateTimeOffset ServerTime);
