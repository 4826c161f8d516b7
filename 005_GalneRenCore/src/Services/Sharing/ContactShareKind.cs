/*
 * Contact share kinds: Own (0, default), Substitute or Colleague.
 */
namespace GalneRen.Core.Services.Sharing;

public enum ContactShareKind
{
    Own,
    Substitute,
    Colleague,
}
