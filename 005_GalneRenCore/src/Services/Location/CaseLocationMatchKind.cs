namespace GalneRen.Core.Services.Location;

/// <summary>
/// What matching a device position to a case's pins produced (§32.11) — the match tests behaviour by
/// inputs and expected outcomes, never "compiles" or "mock called" (§32.11).
/// </summary>
public enum CaseLocationMatchKind
{
    /// <summary>No pin within the radius; nothing matched.</summary>
    None = 0,

    /// <summary>Exactly one pin within the radius — the single usable match case.</summary>
    Unique,

    /// <summary>More than one pin within the radius; the caller adjusts the radius once rather than
    /// guessing (§32.11 D5 explicitly bans automatic radius recomputation).</summary>
    Ambiguous,
}
