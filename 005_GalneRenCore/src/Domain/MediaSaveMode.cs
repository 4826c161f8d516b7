/*
 * Media save mode: Ask (0, default), Overwrite (1) or Copy (2).
 */
namespace GalneRen.Core.Domain;

public enum MediaSaveMode
{
    Ask = 0,
    Overwrite = 1,
    Copy = 2
}
