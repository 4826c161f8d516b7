/*
 * Sorts a candidate GPS fix into accepted or a rejection reason by comparing it with the previous
 * point, returning at the first check that decides. The checks run in this order: coordinates,
 * reported accuracy, time order, implied speed, then minimum movement.
 */
using System;

namespace GalneRen.Core.Services.Travel;

public static class TrackFilter
{
    public static TrackFilterDecision Evaluate(
        TrackPoint? last,
        TrackPoint candidate,
        int consecutiveJumps,
        TrackFilterOptions? options = null)
    {
        var opts = options ?? TrackFilterOptions.Default;

        if (!candidate.HasValidCoordinates)
        {
            return TrackFilterDecision.RejectedInvalid;
        }

        if (candidate.AccuracyMeters is double acc)
        {
            // NaN, infinite or negative accuracy is rejected; a fix without accuracy skips this
            // check.
            if (!double.IsFinite(acc) || acc < 0 || acc > opts.MaxAccuracyMeters)
            {
                return TrackFilterDecision.RejectedAccuracy;
            }
        }

        // With no previous point, any fix that passed the checks above is accepted.
        if (last is not TrackPoint prev)
        {
            return TrackFilterDecision.Accepted;
        }

        if (candidate.Timestamp <= prev.Timestamp)
        {
            return TrackFilterDecision.RejectedOutOfOrder;
        }

        var distanceMeters = GeoMath.HaversineMeters(prev, candidate);
        var deltaSeconds = (candidate.Timestamp - prev.Timestamp).TotalSeconds;

        // Time is already strictly increasing here, so the 0.001 s floor only guards against
        // dividing by a near-zero gap.
        var speed = distanceMeters / Math.Max(deltaSeconds, 0.001);
        if (speed > opts.MaxSpeedMetersPerSecond)
        {
            // Example: with JumpsBeforeReanchor 3, counts 0 and 1 are rejected, and count 2 makes
            // this fix a new anchor.
            if (consecutiveJumps + 1 < opts.JumpsBeforeReanchor)
            {
                return TrackFilterDecision.RejectedJump;
            }

            return TrackFilterDecision.AcceptedAsAnchor;
        }

        // Example: accuracy 30 m and MinStepMeters 5 give a 15 m tolerance.
        var tolerance = Math.Max(opts.MinStepMeters, (candidate.AccuracyMeters ?? 0) * 0.5);
        if (distanceMeters < tolerance)
        {
            return TrackFilterDecision.RejectedStationary;
        }

        return TrackFilterDecision.Accepted;
    }
}
