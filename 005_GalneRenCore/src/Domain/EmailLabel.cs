/*
 * Email address label; Private is 0 and therefore the default.
 */
namespace GalneRen.Core.Domain;

public enum EmailLabel
{
    Private = 0,
    Work = 1,
    Other = 2
}
