/*
 * Pseudonym style: RoleInitial (0, default) or Numbered (1).
 */
namespace GalneRen.Core.Domain.Export;

public enum PseudonymStyle
{
    RoleInitial = 0,
    Numbered = 1
}
