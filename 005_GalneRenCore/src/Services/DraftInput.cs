using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Everything the draft needs, as an immutable snapshot.
/// </summary>
public sealed record DraftInput
{
    /// <summary>
    /// Appointment and Case are required; the title reads Case.Alias and Appointment.Date.
    /// </summary>
    public required Appointment Appointment { get; init; }

    /// <summary>The case; its alias appears in the draft title.</summary>
    public required Case Case { get; init; }

    /// <summary>Timeline markers of the appointment; the draft orders them chronologically.</summary>
    public IReadOnlyList<TimelineMarker> Markers { get; init; } = [];

    /// <summary>Agreements made during the appointment.</summary>
    public IReadOnlyList<Agreement> Agreements { get; init; } = [];

    /// <summary>Next steps after the appointment.</summary>
    public IReadOnlyList<string> NextSteps { get; init; } = [];

    /// <summary>Open points.</summary>
    public IReadOnlyList<string> OpenPoints { get; init; } = [];

    /// <summary>Names of the persons present, listed in the frame section.</summary>
    public IReadOnlyList<string> PresentParticipantNames { get; init; } = [];

    /// <summary>Optional free-text summary, appended to the course section.</summary>
    public string? Summary { get; init; }
}
