namespace GalneRen.Server.Contracts;

/// <summary>
/// Availability-Slot mit Tag und Von/Bis-Zeit.
/// </summary>
public sealed record ContactAvailabilitySlotDto {
    /// <summary>
    /// Day is a plain int and From/To are strings; this record checks neither range nor format.
    /// </summary>
    public required int Day { get; init; }
    public required string From { get; init; }
    public required string To { get; init; }
}
