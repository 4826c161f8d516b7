using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalneRen.Core.Services.Companion;

/// <summary>
/// A case offered for trip navigation, with its appointment (if any) and a ready-made time text.
/// </summary>
public sealed record CompanionTripCase(
    Guid CaseId,
    Guid? AppointmentId,
    string Subject,
    string? TimeText);

/// <summary>
/// The read model the phone streams to the watch. Everything the watch faces show is
/// already resolved here (formatted times, defaults from settings), so the watch renders;
/// it never decides. `Version` gates decoding: a snapshot written by a different shape is
/// treated as nothing, never misread.
/// </summary>
public sealed record CompanionSnapshot(
    int Version,
    DateTimeOffset GeneratedAt,
    DateOnly Day,
    IReadOnlyList<CompanionAppointment> Appointments,
    IReadOnlyList<CompanionAppointment> FollowUps,
    CompanionRunning? Running,
    int OverdueCount,
    int OpenSignatureCount,
    bool SyncProblem,
    string? SyncProblemText,
    bool SubjectsHidden,
    CompanionContactCard? ContactCard = null,
    IReadOnlyList<CompanionTask>? Overdue = null,
    CompanionTrip? Trip = null,
    IReadOnlyList<CompanionTripCase>? TripCases = null)
{
    /// <summary>
    /// Bump this whenever the JSON shape changes; Deserialize returns null for any other value, so
    /// a watch with a different version shows nothing rather than misreading fields.
    /// </summary>
    public const int CurrentVersion = 1;

    /// <summary>
    /// Day comes from the device's local clock, not UTC, so a snapshot built just after local
    /// midnight already belongs to the new day.
    /// </summary>
    public static CompanionSnapshot Empty(DateTimeOffset now)
        => new(
            CurrentVersion, now, DateOnly.FromDateTime(now.LocalDateTime),
            Array.Empty<CompanionAppointment>(), Array.Empty<CompanionAppointment>(),
            null, 0, 0, false, null, false);

    /// <summary>True when there is something worth keeping — an empty phone must not
    /// overwrite a watch that already has data (A18).</summary>
    public bool HasContent => Appointments.Count > 0 || FollowUps.Count > 0 || Running is not null
                           || OverdueCount > 0 || OpenSignatureCount > 0 || SyncProblem;
}

/// <summary>
/// The JSON shape of the companion snapshot. One contract, two consumers: the app writes
/// it, the watch reads it. The version field leads so an old watch can recognise (and
/// ignore) a newer shape instead of mis-decoding.
/// </summary>
public static class CompanionSnapshotJson
{
    /// <summary>
    /// Nulls are left out when writing, so optional members added later stay absent from older
    /// payloads. Enums are written as names, so reordering enum members does not change their
    /// meaning on the wire.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    public static string Serialize(CompanionSnapshot snapshot)
        => JsonSerializer.Serialize(snapshot, Options);

    /// <summary>
    /// Returns null for malformed JSON, a JSON null and any version other than CurrentVersion;
    /// callers get one "no snapshot" case to handle.
    /// </summary>
    public static CompanionSnapshot? Deserialize(string json)
    {
        try
        {
            var snapshot = JsonSerializer.Deserialize<CompanionSnapshot>(json, Options);
            // A payload with no version field reads as 0 and is rejected here.
            return snapshot is not null && snapshot.Version == CompanionSnapshot.CurrentVersion
                ? snapshot
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Everything that matters EXCEPT the stamp. The stamp ages continuously, so comparing
    /// raw snapshots would re-send the watch an identical copy every few minutes; only a
    /// real change (a session started, an appointment closed) earns a fresh send.
    /// </summary>
    public static string ContentKey(CompanionSnapshot snapshot)
        => Serialize(snapshot with { GeneratedAt = default });
}

/// <summary>
/// Pure rules the watch faces share (A11): one definition of "the next thing", "stale",
/// "needs attention".
/// </summary>
public static class CompanionRules
{
    /// <summary>A day-old snapshot is history.</summary>
    public static readonly TimeSpan MaxAge = TimeSpan.FromHours(24);

    /// <summary>
    /// Also stale when the stamp is more than an hour in the future, so a phone with a wrong clock
    /// cannot pin a snapshot as fresh. Exactly 24 hours old still counts as fresh, since the
    /// comparison is strict.
    /// </summary>
    public static bool IsStale(CompanionSnapshot snapshot, DateTimeOffset now)
        => now - snapshot.GeneratedAt > MaxAge
           || snapshot.GeneratedAt - now > TimeSpan.FromHours(1);

    /// <summary>First planned appointment still to come today, or null — the one thing a
    /// watch shows when it shows anything (A11.1).</summary>
    public static CompanionAppointment? Next(CompanionSnapshot snapshot, DateTimeOffset now)
        => snapshot.Appointments
            .Where(a => a.State == Domain.AppointmentState.Planned && a.End > now)
            .OrderBy(a => a.Start)
            .FirstOrDefault();

    /// <summary>How many of today's appointments are not yet done — the "Rest N" counter.</summary>
    public static int Remaining(CompanionSnapshot snapshot, DateTimeOffset now)
        => snapshot.Appointments.Count(a => a.State == Domain.AppointmentState.Planned && a.End > now);

    /// <summary>Worth the wrist's attention at all (red dot, notification).</summary>
    public static bool NeedsAttention(CompanionSnapshot snapshot)
        => snapshot.OverdueCount > 0 || snapshot.OpenSignatureCount > 0 || snapshot.SyncProblem;

    /// <summary>The ongoing notification is shown for a running session, a recording trip
    /// or a sync problem; everything else lives in the complication alone.</summary>
    public static bool ShouldShowLiveActivity(CompanionSnapshot snapshot)
        => snapshot.Running is not null || IsTripRecording(snapshot) || snapshot.SyncProblem;

    /// <summary>
    /// A trip with no end time is still being recorded; a missing trip is never recording.
    /// </summary>
    public static bool IsTripRecording(CompanionSnapshot snapshot)
        => snapshot.Trip is { EndedAt: null };

    /// <summary>
    /// Everything the complication renders, as one string: when this changes, the launcher
    /// may be asked to redraw; when it does not, asking again buys nothing and spends the
    /// watch's complication-update budget on zero information. One definition, so the
    /// complication provider and its tests cannot drift apart.
    /// </summary>
    public static string ComplicationKey(CompanionSnapshot snapshot, DateTimeOffset now)
    {
        // Next and Remaining both depend on now, so the key can change without a new snapshot, for
        // example once the next appointment's end has passed.
        var next = Next(snapshot, now);
        // The trip id is taken only while recording, so Trip is non-null there. "-" stands for
        // none in each slot, so "no next appointment" and "no running session" produce stable
        // keys.
        return string.Join('|',
            next?.Id.ToString() ?? "-",
            next?.Start.ToUnixTimeSeconds().ToString() ?? "-",
            Remaining(snapshot, now),
            snapshot.OverdueCount,
            snapshot.OpenSignatureCount,
            snapshot.Running?.Id.ToString() ?? "-",
            snapshot.SyncProblem ? 1 : 0,
            IsTripRecording(snapshot) ? snapshot.Trip!.Id.ToString() : "-");
    }
}
