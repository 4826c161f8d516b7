namespace GalneRen.App.Services;

/// <summary>Links the app's own Pro licence to the organisation workspace
/// (<see cref="OwnPro.OwnProCoordinator"/>).</summary>
public interface IOwnProLinkGate
{
    /// <summary>True when the own Pro licence covers the workspace, linking it first where needed.</summary>
    Task<bool> EnsureLinkedAsync(CancellationToken ct = default);
}
