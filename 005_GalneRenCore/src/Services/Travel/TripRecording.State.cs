namespace GalneRen.Core.Services.Travel;

public sealed partial class TripRecording
{
    /// <summary>The recording has an end; it takes no more samples.</summary>
    public bool IsFinished => EndedAt is not null;
}
