/*
 * Marital status with Unknown at 0, so an unset value reads as Unknown.
 */
namespace GalneRen.Core.Domain;

public enum MaritalStatus
{
    Unknown = 0,
    Single = 1,
    Married = 2,
    Separated = 3,
    Divorced = 4,
    Widowed = 5,
    RegisteredPartnership = 6
}
