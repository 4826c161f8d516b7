namespace GalneRen.Core.Services.Companion;

/// <summary>
/// The router's view of the device trip recorder — only the operations a wrist command drives.
/// </summary>
/// <remarks>
/// <c>ITripRecorder</c> carries far more than departure and arrival (the GPS track, km-only saving,
/// finishing the day's log), none of which a watch tap should reach. Keeping the surface this narrow
/// is what lets the router be exercised without standing up a recorder, a session and a clock.
/// </remarks>
public interface ICompanionTripRecorder
{
    /// <summary>The trip currently being recorded or awaiting review, if any.</summary>
    Task<CompanionTripStatus> CurrentAsync(CancellationToken ct = default);

    /// <summary>Starts recording a trip at <paramref name="startedAt"/>, returning false if one is
    /// already in progress.</summary>
    /// <param name="tripId">The app-minted id the wearer's tap carried — the device trusts it rather
    /// than minting its own, so the watch's optimistic trip and the phone's record are the same trip.</param>
    Task<bool> StartAsync(
        Guid tripId,
        DateTimeOffset startedAt,
        Guid? caseId,
        Guid? appointmentId,
        CancellationToken ct = default);

    /// <summary>Marks the current trip ended on arrival, leaving it on-device for review (§13.1).</summary>
    /// <returns>False when there is no trip to end.</returns>
    Task<bool> ArriveAsync(Guid tripId, DateTimeOffset endedAt, CancellationToken ct = default);
}
