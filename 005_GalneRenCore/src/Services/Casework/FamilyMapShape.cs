namespace GalneRen.Core.Services.Casework;

/// <summary>
/// How a family map node is drawn (DIAGRAMS.md §15.3, ADR-0150).
/// </summary>
/// <remarks>
/// Circle/square/diamond express <b>gender only</b>; colour expresses <b>kinship</b> (mother/father
/// line) and the navigation marker — never gender, since per §15.1 "female → circle" was announced as
/// circle/square/<i>diamond</i> while "maternal → orange" happens to use the same colour as a
/// non-maternal one (ADR-0150 §5), keeping the two encoded channels independent.
/// </remarks>
public enum FamilyMapShape
{
    /// <summary>Female (§15.3).</summary>
    Circle,

    /// <summary>Male (§15.3).</summary>
    Square,

    /// <summary>Diverse/unknown — drawn explicitly (§15.1 guideline 8, ADR-0176), a bordered shape
    /// that is filled with the background colour rather than a literal "no fill", so it stays distinct
    /// from <see cref="Institution"/> instead of both falling through to a dashed border.</summary>
    Neutral,

    /// <summary>A network partner (school/youth office) — a diamond (§15.3, ADR-0150 2b).</summary>
    Institution,
}
