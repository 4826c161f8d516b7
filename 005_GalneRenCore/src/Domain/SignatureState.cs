/*
 * Signature state: NotSigned (0, default), Signed or Declined.
 */
namespace GalneRen.Core.Domain;

public enum SignatureState
{
    NotSigned = 0,
    Signed = 1,
    Declined = 2
}
