namespace GalneRen.Core.Services;

/// <summary>
/// Why an appointment may not be deleted — and more importantly, why it became reachable for
/// deletion at all: an appointment is only offered for deletion once it is cancelled (ADR-0023).
/// </summary>
public enum AppointmentDeleteBlock
{
    /// <summary>Nothing stops the deletion.</summary>
    None,

    /// <summary>The appointment is signed and therefore immutable.</summary>
    Signed,

    /// <summary>Its time entry has already been recorded — deleting the appointment would discard it
    /// silently from the report, which is not a durable answer.</summary>
    TimeRecorded,

    /// <summary>It carries documentation, which must not go with a planning item.</summary>
    Documented,
}
