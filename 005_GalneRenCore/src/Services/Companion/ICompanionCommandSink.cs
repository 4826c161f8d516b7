namespace GalneRen.Core.Services.Companion;

/// <summary>
/// Receives the two things a companion command does that are not "start a trip".
/// </summary>
/// <remarks>
/// The router stays transport-independent (§29.5): it never reaches for the UI. The host app
/// implements this against its own navigation, and a null implementation is a no-op — which is what
/// leaves the router fully testable without standing up a shell.
/// </remarks>
public interface ICompanionCommandSink
{
    /// <summary>Asks the today view to schedule a follow-up for the appointment (§29.4).</summary>
    void FollowUpRequested(Guid appointmentId);

    /// <summary>Signals that the projected payload should be recomposed and pushed again — the
    /// three-tile grid whose meaning changes once an appointment is running or a trip is open.</summary>
    Task StateChangedAsync(CancellationToken ct = default);
}
