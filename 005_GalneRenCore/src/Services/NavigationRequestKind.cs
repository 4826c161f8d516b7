/*
 * Navigation request kinds, implicitly numbered; Push at 0 is the default.
 */
namespace GalneRen.Core.Services;

public enum NavigationRequestKind
{
    Push,
    Pop,
    PopToRoot,
    Other,
}
