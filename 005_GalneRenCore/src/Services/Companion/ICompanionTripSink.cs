namespace GalneRen.Core.Services.Companion;

/// <summary>
/// Receives the resulting state of a trip command so the host can navigate and refresh.
/// </summary>
/// <remarks>
/// A null implementation is a no-op — which is what leaves the router fully testable without
/// standing up a shell.
/// </remarks>
public interface ICompanionTripSink
{
    /// <summary>Asks the host to open the reconstructed trip as the editable draft it is.</summary>
    void TripOpenRequested(Guid tripId);

    /// <summary>Signals that the projected payload should be recomposed and pushed again (§29.6).</summary>
    Task StateChangedAsync(CancellationToken ct = default);
}
