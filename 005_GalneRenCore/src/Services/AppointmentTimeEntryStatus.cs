namespace GalneRen.Core.Services;

/// <summary>The outcome of
/// <see cref="IAppointmentDurationService.EnsureDurationOnCloseAsync"/>.</summary>
/// <remarks>
/// Three outcomes, not two: a recorded entry is not the same as none having been needed — the
/// closing flow should not offer a duration when there is no duration to record.
/// </remarks>
public enum AppointmentTimeEntryStatus
{
    /// <summary>A duration entry has been recorded.</summary>
    Created,

    /// <summary>A duration entry already exists; nothing was changed.</summary>
    AlreadyExists,

    /// <summary>The appointment has no usable duration, so there is nothing to record. The closing
    /// flow offers the duration editor instead.</summary>
    NoDuration,
}
