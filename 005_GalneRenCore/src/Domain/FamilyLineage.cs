/*
 * Family lineage: Unspecified (0, default), Maternal or Paternal.
 */
namespace GalneRen.Core.Domain;

public enum FamilyLineage
{
    Unspecified = 0,
    Maternal = 1,
    Paternal = 2
}
