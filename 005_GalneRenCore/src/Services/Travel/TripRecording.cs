using System.Collections.Generic;
using System.Linq;

namespace GalneRen.Core.Services.Travel;

/// <summary>
/// A filtered trip. Free of any clock and of the GPS provider: every sample
/// carries its own timestamp when it is offered, so the same recording can be
/// rebuilt from the journal (<see cref="TripJournalCodec"/>) after a crash or
/// an app restart.
/// </summary>
public sealed partial class TripRecording
{
    private readonly List<RecordedPoint> _points = [];
    /// <summary>
    /// Counts how many jumps in a row were rejected and is passed to the filter; it goes back to 0
    /// on any accept.
    /// </summary>
    private int _consecutiveJumps;

    public TripRecording(
        Guid id,
        DateTimeOffset startedAt,
        Guid? caseId,
        Guid? appointmentId)
    {
        Id = id;
        StartedAt = startedAt;
        CaseId = caseId;
        AppointmentId = appointmentId;
    }

    public Guid Id { get; }

    public DateTimeOffset StartedAt { get; }

    public DateTimeOffset? EndedAt { get; private set; }

    public Guid? CaseId { get; }

    public Guid? AppointmentId { get; }

    /// <summary>
    /// True once the trip was closed automatically rather than by an explicit
    /// stop. Persisted so a replayed trip reports the same ending.
    /// </summary>
    public bool AutoFinished { get; private set; }

    public IReadOnlyList<RecordedPoint> RecordedPoints => _points;

    /// <summary>
    /// Builds a new list on every access.
    /// </summary>
    public IReadOnlyList<TrackPoint> Points => _points.Select(p => p.Point).ToList();

    public double DistanceMeters { get; private set; }

    public int RejectedCount { get; private set; }

    /// <summary>
    /// The filter and the replay order check compare new samples against this point, anchors
    /// included.
    /// </summary>
    public TrackPoint? LastPoint => _points.Count > 0 ? _points[^1].Point : null;

    public double Kilometers => DistanceMeters / 1000d;

    /// <summary>
    /// Feeds one raw sample through the track filter and keeps it only if it
    /// is accepted, either as a regular point or as an anchor. Rejected
    /// samples are counted; consecutive jumps are tracked for the filter.
    /// </summary>
    public TrackFilterDecision Offer(TrackPoint candidate, TrackFilterOptions? options = null)
    {
        if (IsFinished)
        {
            // A finished trip takes no more samples; they are reported as out of order.
            return TrackFilterDecision.RejectedOutOfOrder;
        }

        var decision = TrackFilter.Evaluate(LastPoint, candidate, _consecutiveJumps, options);

        if (decision == TrackFilterDecision.Accepted)
        {
            Append(new RecordedPoint(candidate, IsAnchor: false));
            _consecutiveJumps = 0;
        }
        else if (decision == TrackFilterDecision.AcceptedAsAnchor)
        {
            Append(new RecordedPoint(candidate, IsAnchor: true));
            _consecutiveJumps = 0;
        }
        else if (decision == TrackFilterDecision.RejectedJump)
        {
            _consecutiveJumps++;
            RejectedCount++;
        }
        else
        {
            RejectedCount++;
        }

        return decision;
    }

    /// <summary>
    /// Replays one persisted point verbatim. The point was already decided when
    /// it was journalled, so the filter is not run again and anchors keep
    /// their status.
    /// </summary>
    public void Restore(RecordedPoint point)
    {
        // No ordering check is made here; Replay does that before calling it.
        Append(point);
    }

    public void Finish(DateTimeOffset endedAt, bool automatic = false)
    {
        // Clamped so a clock that moved backwards never yields a negative duration.
        EndedAt = endedAt < StartedAt ? StartedAt : endedAt;
        AutoFinished = automatic;
    }

    public TimeSpan Elapsed(DateTimeOffset now)
    {
        return now <= StartedAt ? TimeSpan.Zero : now - StartedAt;
    }

    private void Append(RecordedPoint point)
    {
        // An anchor adds no distance from the point before it, so a jump is not counted as travel;
        // distance from an anchor to the next regular point is counted.
        if (_points.Count > 0 && !point.IsAnchor)
        {
            DistanceMeters += GeoMath.HaversineMeters(_points[^1].Point, point.Point);
        }

        _points.Add(point);
    }
}
