/*
 * Documentation status from Draft (0, default) through Finalized to Locked, values fixed.
 */
namespace GalneRen.Core.Domain;

public enum DocumentationStatus
{
    Draft = 0,
    Finalized = 1,
    Locked = 2
}
