using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// The role, gender and lineage a person named in a document may be matched against, and whether that
/// person is a child.
/// </summary>
/// <param name="Role">The participant role.</param>
/// <param name="Gender">The person's gender.</param>
/// <param name="Lineage">The family lineage.</param>
/// <param name="IsChild">Whether the person is a child.</param>
public sealed record CaseImportRoleMatch(ParticipantRole Role, PersonGender Gender, FamilyLineage Lineage, bool IsChild);
