namespace GalneRen.Core.Services;

/// <summary>
/// EN: One piece of material an appointment has supplied — a photo, video, audio
///     memo, sketch or drawn-up document — with the moment it was made and, for
///     recordings, its length in seconds.
/// DE: Ein Stück Material, das ein Termin geliefert hat — Foto, Film, Sprachmemo,
///     Skizze oder aufgestelltes Dokument — mit dem Zeitpunkt der Entstehung und,
///     bei Aufnahmen, ihrer Länge in Sekunden.
/// </summary>
public sealed record AppointmentCapture(
    Guid Id,
    AppointmentCaptureKind Kind,
    DateTimeOffset At,
    string Title,
    int? DurationSeconds);
