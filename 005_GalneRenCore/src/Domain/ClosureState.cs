/*
 * A closure is either Closed (0, the default) or Reopened (1).
 */
namespace GalneRen.Core.Domain;

public enum ClosureState
{
    Closed = 0,
    Reopened = 1
}
