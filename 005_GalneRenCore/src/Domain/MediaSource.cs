/*
 * Whether media was Captured (0, default) or Imported (1).
 */
namespace GalneRen.Core.Domain;

public enum MediaSource
{
    Captured = 0,
    Imported = 1
}
