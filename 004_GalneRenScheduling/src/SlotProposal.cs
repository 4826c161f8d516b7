namespace GalneRen.Scheduling;

/// <summary>
/// A concrete time on which the meeting could take place — arithmetic, nothing more:
/// where the meeting would start and end, and which of the required participants are
/// free, busy or not-free-known for exactly that time. The visibility rule (<see href="../../../../../docs/adr/0028-agenda-plane-and-visibility-boundary.md">ADR 0028</see>)
/// decides what a caller may *show* about a proposal: the busy detail only to one
/// who may see it; for anyone else nothing but the slot and how many are
/// busy or unclear.
/// </summary>
public sealed record SlotProposal(
    DateTime Start,
    DateTime End,
    IReadOnlyList<Guid> FreeFor,
    IReadOnlyList<Guid> BusyFor,
    IReadOnlyList<Guid>? UnknownFor = null)
{
    /// <summary>
    /// Participants for whom availability is not-free-known for this slot: they are
    /// neither known busy nor known free. Read as the third state it is; an empty
    /// list (the default) means every required participant is answered — known
    /// free or known busy.
    /// </summary>
    public IReadOnlyList<Guid> Unclear => UnknownFor ?? Array.Empty<Guid>();

    /// <summary>
    /// True when no participant is busy and none is unclear: this slot suits
    /// everyone. Unclear participants keep a slot from this, but not from being
    /// proposed (<see href="../../../../../docs/adr/0030-multi-party-coordination-is-agenda-scheduling-not-kanban.md">ADR 0030</see>).
    /// </summary>
    public bool SuitsEveryone => BusyFor.Count == 0 && Unclear.Count == 0;
}
