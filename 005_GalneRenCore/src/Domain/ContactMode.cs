/*
 * Contact mode with Unspecified at 0, so an unset value stays unspecified.
 */
namespace GalneRen.Core.Domain;

public enum ContactMode
{
    Unspecified = 0,
    FaceToFace = 1,
    Indirect = 2
}
