/*
 * Whether a closure applies to a Case (0) or a Worker (1).
 */
namespace GalneRen.Core.Domain;

public enum ClosureScope
{
    Case = 0,
    Worker = 1
}
