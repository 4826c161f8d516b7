namespace GalneRen.Core.Services.Travel;

/// <summary>
/// How long a recording may run before it is treated as abandoned. The
/// window is deliberately generous; its only job is to catch a recording
/// that was never stopped.
/// </summary>
public static class TripRecordingPolicy
{
    /// <summary>
    /// Both IsOverdue and the AutoFinishAt ceiling use this window.
    /// </summary>
    public static readonly TimeSpan ResumeWindow = TimeSpan.FromHours(12);

    /// <summary>
    /// True when an unfinished recording started more than the resume window
    /// before <c>now</c>.
    /// </summary>
    public static bool IsOverdue(TripRecording recording, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(recording);

        // The comparison is strict: a trip exactly 12 hours old is not overdue yet.
        return !recording.IsFinished && (now - recording.StartedAt) > ResumeWindow;
    }

    /// <summary>
    /// When an abandoned recording is to be closed: the last point it actually
    /// saw. A trip with no points, or whose last point lies before the start,
    /// closes where it began, and never later than the resume window after the
    /// start.
    /// </summary>
    public static DateTimeOffset AutoFinishAt(TripRecording recording)
    {
        ArgumentNullException.ThrowIfNull(recording);

        // Example: start 08:00, last point 23:30, so the trip closes at the 20:00 deadline.
        var deadline = recording.StartedAt + ResumeWindow;
        var lastSeen = recording.LastPoint?.Timestamp ?? recording.StartedAt;

        if (lastSeen < recording.StartedAt)
        {
            return recording.StartedAt;
        }

        return lastSeen > deadline ? deadline : lastSeen;
    }
}
