/*
 * Whether a staff substitution comes from the Directory (0) or a CaseDelegation (1).
 */
namespace GalneRen.Core.Domain;

public enum StaffSubstitutionOrigin
{
    Directory = 0,
    CaseDelegation = 1
}
