using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Kanonische Felder eines zu speichernden Trips. Beginn, Ende und Strecke
/// sind Pflichtangaben und werden per <c>required</c>-Init gesetzt;
/// <see cref="TripService"/> baut daraus den <see cref="Trip"/>.
/// </summary>
public sealed record TripSaveRequest
{
    /// <summary>Beginn der Fahrt.</summary>
    public required DateTimeOffset StartedAt { get; init; }

    /// <summary>Ende der Fahrt.</summary>
    public required DateTimeOffset EndedAt { get; init; }

    /// <summary>Gefahrene Strecke in Kilometern.</summary>
    public required double Kilometers { get; init; }

    /// <summary>Zugehöriger Fall; <c>null</c> für fallunabhängige Fahrten.</summary>
    public Guid? CaseId { get; init; }

    /// <summary>Zugehöriger Termin; unabhängig vom <see cref="CaseId"/> wählbar.</summary>
    public Guid? AppointmentId { get; init; }

    /// <summary>Startort der Fahrt, falls bekannt.</summary>
    public string? StartLocation { get; init; }

    /// <summary>Zielort der Fahrt, falls bekannt.</summary>
    public string? Destination { get; init; }

    /// <summary>Anlass der Fahrt, falls bekannt.</summary>
    public string? Purpose { get; init; }

    /// <summary>Freie Bemerkung.</summary>
    public string? Note { get; init; }

    /// <summary>Optionaler GPS-Track der Fahrt.</summary>
    public string? Track { get; init; }

    /// <summary>Optionale Kennung der zugehoerigen Aufzeichnung.</summary>
    public Guid? RecordingId { get; init; }
}

/// <summary>
/// Aktualisiert einen bestehenden Trip. Ein eigener Typ statt einer
/// Erweiterung von <see cref="TripSaveRequest"/> — dessen <c>required</c>
/// <c>StartedAt</c>/<c>EndedAt</c> haette ein Teil-Update nicht ausdruecken koennen.
/// </summary>
public sealed record TripUpdateRequest
{
    /// <summary>Kennung des zu aktualisierenden Trips.</summary>
    public required Guid TripId { get; init; }

    /// <summary>
    /// Beginn der Fahrt — <see langword="null"/>, wenn der Anfang unveraendert
    /// bleibt.
    /// </summary>
    public DateTimeOffset? StartedAt { get; init; }

    /// <summary>
    /// Ende der Fahrt — <see langword="null"/>, wenn das Ende unveraendert
    /// bleibt.
    /// </summary>
    public DateTimeOffset? EndedAt { get; init; }

    /// <summary>Gefahrene Strecke in Kilometern (immer neu gesetzt).</summary>
    public required double Kilometers { get; init; }

    /// <summary>
    /// Zugehoeriger Fall; <see langword="null"/> fuer fallunabhaengige
    /// Fahrten (wie bei <see cref="TripSaveRequest.CaseId"/>).
    /// </summary>
    public Guid? CaseId { get; init; }

    /// <summary>Startort der Fahrt, falls bekannt.</summary>
    public string? StartLocation { get; init; }

    /// <summary>Zielort der Fahrt, falls bekannt (analog <see cref="StartLocation"/>).</summary>
    public string? Destination { get; init; }

    /// <summary>Anlass der Fahrt, falls bekannt (analog <see cref="StartLocation"/>).</summary>
    public string? Purpose { get; init; }

    /// <summary>Freie Bemerkung.</summary>
    public string? Note { get; init; }
}

/// <summary>
/// Ergebnis von <see cref="TripService.UpdateAsync"/>, inklusive des zugehoerigen
/// <see cref="WorkTimeEntry"/>.
/// </summary>
public sealed record TripUpdateResult(
    TripUpdateStatus Status,
    Trip Trip,
    WorkTimeEntry Entry,
    bool SignatureRemoved = false,
    ActivityReportClosure? Closure = null);

/// <summary>
/// Ergebnis von <see cref="TripService.SaveAsync"/>, inklusive des zugehoerigen
/// <see cref="WorkTimeEntry"/> und eines optionalen <see cref="ActivityReportClosure"/>.
/// </summary>
public sealed record TripSaveResult(
    TripSaveStatus Status,
    Trip Trip,
    WorkTimeEntry Entry,
    ActivityReportClosure? Closure = null);
