/*
 * Carries the case data that fills a cover-sheet checklist: header fields, the young persons, both
 * parents and three lists of other participants.
 */
namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Plain data the cover-sheet renderer fills its checklist from.
/// </summary>
public sealed record CaseCoverSheet(
    string YouthOffice,
    string Place,
    DateOnly Date,
    string FileNumber,
    IReadOnlyList<CaseCoverSheetYoungPerson> YoungPersons,
    CaseCoverSheetParent Mother,
    CaseCoverSheetParent Father,
    IReadOnlyList<CaseCoverSheetParticipant> SiblingsOutsideHousehold,
    IReadOnlyList<CaseCoverSheetParticipant> OthersInHousehold,
    IReadOnlyList<CaseCoverSheetParticipant> OthersOutsideHousehold)
{
    /// <summary>
    /// Not a constructor parameter, so it defaults to false unless set in an object initializer or
    /// a with-expression.
    /// </summary>
    public bool Pseudonymized { get; init; }
}
