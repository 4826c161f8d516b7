/*
 * Bit flags that combine with the | operator; None is 0, others use bits 1, 2 and 4, so
 * SupervisedContact | FamilySupport is 3.
 */
namespace GalneRen.Core.Domain;

[Flags]
public enum WorkStyle
{
    None = 0,
    SupervisedContact = 1,
    FamilySupport = 2,
    OtherAmbulatory = 4
}
