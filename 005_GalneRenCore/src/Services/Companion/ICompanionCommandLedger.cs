namespace GalneRen.Core.Services.Companion;

/// <summary>
/// The durable set of companion actions already carried out on this device (§29.5/§29.6).
/// </summary>
/// <remarks>
/// Separate from the store, and deliberately so: this is a wear-event concern rather than a data-model
/// one, and it is kept off the appointment's own record so that a synchronised appointment can never
/// double a watch command (§29.12). Scoping by workspace is the caller's concern — the backing store is
/// app-wide, and mixing workspaces in one set would be a privacy defect no number of correct membership
/// checks could excuse.
/// </remarks>
public interface ICompanionCommandLedger
{
    /// <summary>Whether this command has already run here.</summary>
    bool IsCompleted(string commandId);

    /// <summary>Durably records the command as run.</summary>
    void Complete(string commandId);
}
