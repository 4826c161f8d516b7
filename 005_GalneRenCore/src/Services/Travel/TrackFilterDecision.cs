namespace GalneRen.Core.Services.Travel;

/// <summary>What the track filter decided about one recorded point.</summary>
public enum TrackFilterDecision
{
    /// <summary>
    /// Only the first two members keep a point; every Rejected member names why a point was
    /// dropped.
    /// </summary>
    Accepted,
    AcceptedAsAnchor,
    RejectedInvalid,
    RejectedAccuracy,
    RejectedOutOfOrder,
    RejectedStationary,
    RejectedJump,
}
