/*
 * Media kind: Photo (0, default) or Video (1).
 */
namespace GalneRen.Core.Domain;

public enum MediaKind
{
    Photo = 0,
    Video = 1
}
