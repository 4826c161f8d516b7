namespace GalneRen.Core.Services.Casework;

/// <summary>
/// The kind of relationship a family map edge represents (DIAGRAMS.md §15.3, ADR-0150).
/// </summary>
/// <remarks>
/// An enum, not a string, so the renderer cannot drift into treating two spellings of the same line
/// style as different — colour, dash and arrowhead are all quick calculations with no resources behind
/// them and no platform dependency, fitting alongside node shape and label line breaking rather than
/// being part of any resource.
/// </remarks>
public enum FamilyMapEdgeKind
{
    /// <summary>Spouse or partner — the bar between two nodes (§15.3).</summary>
    Partnership,

    /// <summary>Parent → child. Edges out of a separated partnership construct (below) attach to
    /// this kind too: a child is drawn under its <i>pair</i> bar, not directly under either parent
    /// (§15.3's x-position retained against its parent) — see "node placement ignores these edge
    /// kinds" in <c>FamilyMapLayout</c> for exactly how that interacts with child placement.</summary>
    ParentChild,

    /// <summary>Network partner — a school or youth office — directed from the case subject.</summary>
    Network,

    /// <summary>No longer living together, but no court decision has been recorded (§15.3). Drawn
    /// from the separation alone (ADR-0150's superseded map-extension amendment no longer exists —
    /// the pair record itself lives in storage now, ADR-0200).</summary>
    SeparatedPartnership,

    /// <summary>Lives together as an unmarried couple, cohabiting (§15.3) — kept distinct from
    /// <see cref="Partnership"/>'s married-spouse bar rather than guessed from <c>MaritalStatus</c>
    /// alone, which carries no "cohabiting" option. Stored on <c>OtherPartnership</c>.</summary>
    Cohabitation,

    /// <summary>An assigned <c>Role</c> case member — foster carer, ASD, or day-carer — connected to
    /// the HilfePlanZiel's one child (§16.3 3f.1, ADR-0164). A separate edge kind rather than a third
    /// meaning for <see cref="Partnership"/>'s family bar, whose endpoints are both always family.</summary>
    Care,
}
