using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Companion;

/// <summary>
/// A read-only view of a reservation, shaped for a small screen: two times and a one-line gist.
/// </summary>
public sealed record CompanionAppointment(
    Guid Id,
    DateTimeOffset Start,
    DateTimeOffset End,
    string TimeText,
    string Kind,
    string KindCode,
    string Subject,
    string Location,
    AppointmentState State);

/// <summary>
/// A service that is currently running, and since when.
/// </summary>
public sealed record CompanionRunning(
    Guid Id,
    string Kind,
    string KindCode,
    string Subject,
    DateTimeOffset StartedAt);

/// <summary>
/// A contact card: a name, a subtitle and a QR code image.
/// </summary>
public sealed record CompanionContactCard(string Name, string Subtitle, string QrPng);

/// <summary>
/// An open to-do, shaped for a small screen: the title and when it is due, plus its subject.
/// </summary>
public sealed record CompanionTask(
    Guid Id,
    string Title,
    string DueText,
    string Subject);

/// <summary>
/// A journey, shaped for a small screen: two times, a distance, its subject and whether it is
/// still being located.
/// </summary>
public sealed record CompanionTrip(
    Guid Id,
    DateTimeOffset StartedAt,
    DateTimeOffset? EndedAt,
    double Kilometers,
    string Subject,
    bool Locating);
